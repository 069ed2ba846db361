namespace AlriLor.Peripherals
{
    using System;

    /// <summary>
    /// Caption under which a host shows a decoded field, and whether it shows it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class DisplayOptionsAttribute : Attribute
    {
        public DisplayOptionsAttribute(string caption)
        {
            Caption = caption;
        }

        public string Caption { get; private set; }

        public bool CanDisplay { get; set; }
    }
}
