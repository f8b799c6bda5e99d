namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Resources.Theme
{
    /// <summary>
    /// Theme entry: a name and its value as text. AdvancedResourceDictionary turns the text into
    /// the WPF value the entry's type stands for.
    /// </summary>
    public abstract class Resource
    {
        protected Resource()
        {
        }

        protected Resource(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
