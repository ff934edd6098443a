using System;

namespace NorteNor.OBVIZA
{
    /// <summary>An object created with administrator rights; disposing it releases the object.</summary>
    public interface IElevated<out T> : IDisposable
    {
        T Instance { get; }
    }

    /// <summary>Creates T with administrator rights (after the elevation prompt).</summary>
    public interface IElevationMoniker<out T>
    {
        IElevated<T> Create();
    }
}
