using System;

namespace ZaldeRix.Caching
{
  /// <summary>
  /// Represents the cache manager interface used to control how and when images are cached
  /// </summary>
  public interface ICacheManager
  {
    /// <summary>
    /// Defines how many images can be cached concurrently
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">value must be greater than zero</exception>
    /// <value>New value of capacity.</value>
    int Capacity
    {
      // Setting zero or less must throw ArgumentOutOfRangeException.
      get;
      set;
    }

    /// <summary>
    /// Defines the folder name to where the cached items are written
    /// </summary>
    /// <exception cref="ArgumentNullException">value must not be null</exception>
    /// <value>New folder name where cache items are written</value>
    string CacheFolder
    {
      // Setting null must throw ArgumentNullException.
      get;
      set;
    }

    /// <summary>
    /// Notifies the cache manager that a new image should be cached.
    /// This method does not actually swap out the image but will supply it to the cache manager for
    /// inspection and weither it should be cached or not.
    /// The cache manager will eventually Dispose the image if required.
    /// </summary>
    /// <param name="image">the image to be cached</param>
    void Add(PixImage image);

    /// <summary>
    /// Notifies the cache manager that an existing image that is being cached is going to be disposed.
    /// The cache manager must remove an element from the underlying collection.
    /// </summary>
    /// <param name="image">image item for removal</param>
    void Remove(PixImage image);

    /// <summary>
    /// Clears cache
    /// </summary>
    void Clear();
  }
}
