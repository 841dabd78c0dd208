// Stand-in for the maker's framework (GALREVAN.Framework.Common): object mapping, handed to AutoMapper.
using AutoMapper;

namespace GALREVAN.Framework.Common;

public static class AutoMapperUtils
{
    public static TDest AutoMap<TSource, TDest>(this TSource source)
    {
        return MapperOf<TSource, TDest>.Mapper.Map<TDest>(source);
    }

    private static class MapperOf<TSource, TDest>
    {
        public static readonly IMapper Mapper = new MapperConfiguration(cfg => cfg.CreateMap<TSource, TDest>()).CreateMapper();
    }
}
