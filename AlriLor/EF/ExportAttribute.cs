namespace AlriLor.EF
{
    using System;

    /// <summary>
    /// Marks a plug-in class as exported under a contract type; peripheral managers look for it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(Type contractType)
        {
            ContractType = contractType;
        }

        public Type ContractType { get; private set; }
    }
}
