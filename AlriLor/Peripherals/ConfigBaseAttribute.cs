namespace AlriLor.Peripherals
{
    using System;

    /// <summary>
    /// Base of the config attributes: names the setting's field.
    /// </summary>
    public abstract class ConfigBaseAttribute : Attribute
    {
        protected ConfigBaseAttribute(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; private set; }
    }
}
