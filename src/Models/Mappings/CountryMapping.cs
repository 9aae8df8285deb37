/*
 * AutoMapper profile that maps CountryResource and CountryModel both ways by matching member
 * names.
 */
using AutoMapper;
using Resources;


namespace Models.Mappings
{
    public class CountryMapping : Profile
    {
        public CountryMapping()
        {
            CreateMap<CountryResource, CountryModel>();
            CreateMap<CountryModel, CountryResource>();
        }
    }
}
