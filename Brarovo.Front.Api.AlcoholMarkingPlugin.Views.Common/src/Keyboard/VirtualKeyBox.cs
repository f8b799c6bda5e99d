/*
 * Declares the handler signatures for the character-typed and virtual-key-typed routed events.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Keyboard
{
    public delegate void CharacterTypedEventHandler(object sender, CharacterTypedRoutedEventArgs e);

    public delegate void VirtualKeyTypedEventHandler(object sender, VirtualKeyTypedRoutedEventArgs e);
}
