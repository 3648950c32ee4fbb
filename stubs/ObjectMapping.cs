// Stand-in for ABP's Volo.Abp.ObjectMapping and Volo.Abp.AutoMapper packages (not served here): the object
// mapper runs on AutoMapper, with the profiles of each assembly that AddMaps names.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.AutoMapper;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.ObjectMapping
{
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);

        TDestination Map<TSource, TDestination>(TSource source, TDestination destination);
    }
}

namespace Volo.Abp.AutoMapper
{
    public class AbpAutoMapperOptions
    {
        public List<Action<IMapperConfigurationExpression>> Configurators { get; } = new();

        public bool ValidateMaps { get; set; }

        public void AddMaps<TModule>(bool validate = false)
        {
            Configurators.Add(configuration => configuration.AddMaps(typeof(TModule).Assembly));
            // In this stub, any module asking for validation turns on a check of the whole mapper
            // configuration. ABP validates only the profiles of the assemblies added with
            // validation set.
            ValidateMaps |= validate;
        }
    }

    public class AutoMapperObjectMapper : IObjectMapper
    {
        private readonly IMapper _mapper;

        public AutoMapperObjectMapper(IMapper mapper)
        {
            _mapper = mapper;
        }

        public TDestination Map<TSource, TDestination>(TSource source) => _mapper.Map<TSource, TDestination>(source);

        public TDestination Map<TSource, TDestination>(TSource source, TDestination destination) => _mapper.Map(source, destination);
    }

    public static class AbpAutoMapperExtensions
    {
        public static IServiceCollection AddAutoMapperObjectMapper<TContext>(this IServiceCollection services)
        {
            services.AddSingleton<IMapper>(provider =>
            {
                var options = provider.GetRequiredService<IOptions<AbpAutoMapperOptions>>().Value;
                var configuration = new MapperConfiguration(expression => options.Configurators.ForEach(configure => configure(expression)));
                if (options.ValidateMaps)
                {
                    configuration.AssertConfigurationIsValid();
                }
                return configuration.CreateMapper();
            });
            return services.AddTransient<IObjectMapper, AutoMapperObjectMapper>();
        }

        public static IMappingExpression<TSource, TDestination> Ignore<TSource, TDestination, TMember>(
            this IMappingExpression<TSource, TDestination> mappingExpression,
            Expression<Func<TDestination, TMember>> destinationMember)
        {
            return mappingExpression.ForMember(destinationMember, options => options.Ignore());
        }
    }
}
