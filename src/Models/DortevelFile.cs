namespace VallaLia.Models
{
    /// <summary>
    /// A client file listed in the payload; Name is its path relative to the install folder.
    /// </summary>
    public class DortevelFile
    {
        public string Name { get; set; }
        public string Hash { get; set; }
        public long Size { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
