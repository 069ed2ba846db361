namespace AlriLor.FastSkanEmulator
{
    /// <summary>
    /// Объект, 
    /// описывающий отсканированный раптор
    /// </summary>
    class QueueItem
    {
        //Название сканированного учетного файла
        private string credentialType;
        /// <summary>
        /// Read-only: both values are fixed at construction.
        /// </summary>
        public string CredentialType
        {
            get { return credentialType; }
        }
        //Содержимое сканированного учетного файла
        private byte[] rawData;
        public byte[] RawData
        {
            get { return rawData; }
        }
        
        
        
        /// <summary>
        /// конструктор
        /// </summary>
        /// <param name="credentialType">тип сканируемого учетного файла</param>
        /// <param name="rawData">бинарное содержимое сканируемого учетного файла</param>
        public QueueItem(string credentialType, byte[] rawData)
        {
            // No null checks, so a null type or data is kept as given.
            this.credentialType = credentialType;
            // Keeps the caller's array itself, not a copy, so later edits to it show in RawData.
            this.rawData = rawData;
        }

    }
}
