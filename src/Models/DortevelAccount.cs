namespace VallaLia.Models
{
    public class DortevelAccount
    {
        public string Username { get; set; }

        /// <summary>
        /// Password encrypted by ClassicUOHelper.Encrypt
        /// </summary>
        public string EncPassword { get; set; }
    }
}
