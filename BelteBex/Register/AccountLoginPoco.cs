namespace BelteBex.Register {
    
    
    /// <summary>
    /// Link between an account and a login (AccountPoco.AccountLogins, LoginPoco.AccountLogins).
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/alrilor.Poco.applicationserver")]
    public class AccountLoginPoco : PocoBase {
    }
}
