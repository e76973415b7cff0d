/*
 * Read-only collection view that calls the provider on every Count and every enumeration, so it
 * always reflects the source at that moment and Count walks the whole sequence again each time.
 */
using System.Collections;

namespace XBRLCoreDomain.Report;

public class DelegatingCollection<T> : IReadOnlyCollection<T>
{
    private readonly Func<IEnumerable<T>> _provider;

    public DelegatingCollection(Func<IEnumerable<T>> provider)
    {
        _provider = provider;
    }

    /// <inheritdoc />
    public int Count => _provider().Count();

    /// <inheritdoc />
    public IEnumerator<T> GetEnumerator() => _provider().GetEnumerator();

    /// <inheritdoc />
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
