/*
 * Declares two attributes, each allowed at most once per property, that pass a field name to the
 * ConfigBaseAttribute constructor and add nothing else.
 */
namespace AlriLor.Peripherals
{
    using System;

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ConfigTextAttribute : ConfigBaseAttribute
    {
        public ConfigTextAttribute(string fieldName) : base(fieldName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ConfigCheckboxAttribute : ConfigBaseAttribute
    {
        public ConfigCheckboxAttribute(string fieldName) : base(fieldName)
        {
        }
    }
}
