/*
 * Copies properties of the same name from a source to a target using reflection.
 */
using System.Linq;
using System.Reflection;
using NLog;

namespace RstUtils
{
    public static class AutoMap
    {
        /// <summary>
        /// For each property of the TTarget interface that the target marks [Map], copies the TSource property of the same name.
        /// </summary>
        public static void MapProperties<TSource, TTarget>(TSource source, TTarget target, ILogger logger)
        {
            // Interface properties are added because GetProperties on an interface type leaves out
            // members of the interfaces it inherits; a name found twice is copied twice.
            var targetProperties = typeof(TTarget).GetProperties()
                .Concat(typeof(TTarget).GetInterfaces().SelectMany(i => i.GetProperties()));

            foreach (var property in targetProperties)
            {
                // Looked up on the runtime type, so the [Map] attribute must be on the concrete
                // class's property, not on the interface.
                var targetProperty = target.GetType().GetProperty(property.Name);
                if (targetProperty == null || targetProperty.GetCustomAttribute<MapAttribute>() == null)
                {
                    continue;
                }

                var sourceProperty = typeof(TSource).GetProperty(property.Name);
                if (sourceProperty == null)
                {
                    // A missing source property is logged, if a logger is given, and skipped
                    // rather than causing a failure.
                    logger?.Warn($"AutoMap: {typeof(TSource).Name} has no property {property.Name}");
                    continue;
                }

                targetProperty.SetValue(target, sourceProperty.GetValue(source));
            }
        }
    }
}
