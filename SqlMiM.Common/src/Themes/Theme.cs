using System;

namespace SqlMiM.Common.Themes
{
    /// <summary>
    /// A named resource dictionary of brushes that the application can switch to.
    /// </summary>
    public class Theme
    {
        public Theme(string name, Uri source)
        {
            Name = name;
            Source = source;
        }

        public string Name { get; private set; }

        public Uri Source { get; private set; }
    }
}
