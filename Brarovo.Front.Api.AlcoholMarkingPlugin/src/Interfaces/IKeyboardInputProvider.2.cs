namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Interfaces
{
	/// <summary>
	/// Implemented by the terminal; the add-on calls ShowKeyboard and receives the user's typed
	/// text.
	/// </summary>
	public interface IKeyboardInputProvider
	{
		/// <summary>
		/// Позволяет отобразить UI-элемент для ввода данных
		/// </summary>
		/// <param name="title">Текст заголовка</param>
		/// <param name="initialText">Начальный текст</param>
		string ShowKeyboard( string title, string initialText );
	}
}
