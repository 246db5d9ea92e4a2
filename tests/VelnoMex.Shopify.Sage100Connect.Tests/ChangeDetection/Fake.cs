using System.Reflection;

namespace VelnoMex.Shopify.Sage100Connect.Tests.ChangeDetection;

/// <summary>Implements interface T by handing every call (method name, arguments) to a handler.</summary>
public class Fake<T> : DispatchProxy where T : class
{
    private Func<string, object?[], object?> _handler = null!;

    public static T Of(Func<string, object?[], object?> handler)
    {
        var proxy = Create<T, Fake<T>>();
        ((Fake<T>)(object)proxy)._handler = handler;
        return proxy;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args) => _handler(method!.Name, args ?? []);
}
