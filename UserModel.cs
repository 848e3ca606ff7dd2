    /// <summary>
    /// Plain holder for four string user properties, with no logic.
    /// </summary>
    public class UserModel
    {
        public string userid { get; set; }
        public string deviceId { get; set; }
        public string is_sys { get; set; }
        public string sys_level { get; set; }
    }
