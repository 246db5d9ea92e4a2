/*
 * Pool backed by a ConcurrentBag. Get takes any stored item or makes a new one with the generator.
 * Return adds an item back with no size limit or check.
 */
using System.Collections.Concurrent;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Tools;

internal class ObjectPool<T>
{
    public ObjectPool(Func<T> objectGenerator)
    {
        _objectGenerator = objectGenerator ?? throw new ArgumentNullException(nameof(objectGenerator));
        _objects = new ConcurrentBag<T>();
    }

    public T Get()
    {
        return _objects.TryTake(out var item) ? item : _objectGenerator();
    }

    public void Return(T item)
    {
        _objects.Add(item);
    }

    private readonly ConcurrentBag<T> _objects;
    private readonly Func<T> _objectGenerator;
}
