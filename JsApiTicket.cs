using System.Runtime.Serialization;



    /// <summary>
    /// Shape of the jsapi ticket reply. JsonConvert fills each property whose name matches a field
    /// in the reply.
    /// </summary>
    public class JsApiTicket
    {

        [DataMember(Order = 0)]
        public string errcode { get; set; }

        [DataMember(Order = 1)]
        public string errmsg { get; set; }
    
        /// <summary>
        /// ticket
        /// </summary>
        [DataMember(Order = 2)]
        public string ticket { get; set; }

        [DataMember(Order = 3)]
        public int expires_in { get; set; }
    
    }
