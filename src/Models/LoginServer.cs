namespace VallaLia.Models
{
    public class LoginServer
    {
        public string Name { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
    }
}
