using System.Reflection;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Order;

/// <summary>
/// An implementation of any interface that records each call and answers with what
/// <see cref="Answer"/> gives (wrapped in a task for async members), or the default.
/// </summary>
public class Fake<T> : DispatchProxy where T : class
{
    public List<(string Method, object?[] Arguments)> Calls { get; } = [];

    public Func<string, object?[], object?> Answer { get; set; } = (_, _) => null;

    public static (T Instance, Fake<T> Fake) Create(Func<string, object?[], object?>? answer = null)
    {
        var instance = DispatchProxy.Create<T, Fake<T>>();
        var fake = (Fake<T>)(object)instance;
        fake.Answer = answer ?? fake.Answer;
        return (instance, fake);
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        Calls.Add((method!.Name, args ?? []));
        var result = Answer(method.Name, args ?? []);
        var type = method.ReturnType;
        if (type == typeof(Task))
            return Task.CompletedTask;
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
        {
            var valueType = type.GetGenericArguments()[0];
            return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(valueType)
                .Invoke(null, [result ?? (valueType.IsValueType ? Activator.CreateInstance(valueType) : null)]);
        }
        return result ?? (type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
    }
}
