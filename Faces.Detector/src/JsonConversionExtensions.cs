using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Newtonsoft.Json;

namespace Faces.Detector;

/// <summary>
/// Stores a property as JSON text, the form that JsonTypeHandler reads through Dapper.
/// </summary>
public static class JsonConversionExtensions
{
    public static PropertyBuilder<T> HasJsonConversion<T>(this PropertyBuilder<T> builder)
    {
        return builder.HasConversion(
            x => JsonConvert.SerializeObject(x),
            x => JsonConvert.DeserializeObject<T>(x));
    }

    /// <summary>
    /// Arrays are compared by their elements, so a change to one element is saved.
    /// </summary>
    public static PropertyBuilder<T[]> HasJsonConversionArray<T>(this PropertyBuilder<T[]> builder)
    {
        builder.HasJsonConversion().Metadata.SetValueComparer(new ValueComparer<T[]>(
            (x, y) => x == null ? y == null : y != null && x.SequenceEqual(y),
            x => x == null ? 0 : x.Aggregate(0, (hash, item) => HashCode.Combine(hash, item)),
            x => x == null ? null : x.ToArray()));
        return builder;
    }
}
