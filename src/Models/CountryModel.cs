/*
 * Form model for one country; CountryController posts it when RowVersion is null or empty, and
 * puts it otherwise.
 */
using System.ComponentModel.DataAnnotations;

namespace Models
{
    public class CountryModel
    {
        public int Id { get; set; }

        public string Code2 { get; set; }

        [MaxLength(3)]
        public string Code3 { get; set; }

        public string Name { get; set; }

        public string RowVersion { get; set; }

    }

}
