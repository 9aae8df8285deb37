namespace Resources
{
    /// <summary>
    /// A country as the back end sends and receives it under /api/country/.
    /// </summary>
    public class CountryResource
    {
        public int Id { get; set; }

        public string Code2 { get; set; }

        public string Code3 { get; set; }

        public string Name { get; set; }

        public string RowVersion { get; set; }
    }
}
