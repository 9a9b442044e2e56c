/*
 * Adapts a non-generic IEnumerator to IEnumerator<T> by casting each element to T as it is read.
 * MoveNext and Reset pass straight through to the wrapped enumerator. Disposing the wrapper
 * disposes the wrapped enumerator only when it implements IDisposable.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace EvvaVik.ZalriNia.Framework.Collection
{
public class GenericWrapperEnumerator<T> : IEnumerator<T>, IDisposable
{
    private readonly IEnumerator enumerator;
    public GenericWrapperEnumerator(IEnumerator enumerator)
    {
        if (enumerator == null)
        {
            throw new ArgumentNullException("enumerator");
        } 
        this.enumerator = enumerator;
    }
    public T Current
    {
        get
        {
            if (enumerator == null)
            {
                throw new ObjectDisposedException(null);
            }
            // Elements are not checked up front, so an element that is not a T throws
            // InvalidCastException only when it is read here.
            return (T)enumerator.Current; 
        }
    }
    /// <summary>
    /// The non-generic view goes through the typed getter, so both views apply the same cast.
    /// </summary>
    object System.Collections.IEnumerator.Current { get { return Current; } }
    public bool MoveNext()
    {
        if (enumerator == null)
        {
            throw new ObjectDisposedException(null);
        }
        return enumerator.MoveNext();
    }
    public void Reset()
    {
        if (enumerator == null)
        {
            throw new ObjectDisposedException(null);
        }
        enumerator.Reset();
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        } 
        // A non-generic enumerator need not be disposable, so it is disposed only when it supports
        // IDisposable.
        var disposable = enumerator as IDisposable;
        if (disposable != null)
        {
            disposable.Dispose();
        }
    }
}
}
