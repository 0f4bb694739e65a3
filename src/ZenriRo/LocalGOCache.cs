/*
 * Pools instances of prefabs, with one pool per prefab held in a static dictionary. Each instance
 * gets a CacheListener whose onDisable and onEnable events move it into and out of its pool's free
 * list, so deactivating an object returns it and activating it claims it. nextInstance pops the
 * newest free instance or instantiates a new one, then activates it. Destroying a pool removes its
 * idle instances at once and destroys instances still in use when they come back.
 */
using System.Collections.Generic;

using UnityEngine;

namespace ZenriRo
{
  public class LocalGOCache
  {
    public class CacheEntry
    {
      private bool _destroyed = false;

      private GameObject _prefab;
      private bool _prefabContainListener;

      private List<GameObject> _freeInstances = new List<GameObject>();

      public event System.Action onDestroy;

      public CacheEntry(GameObject prefab, int initSize)
      {
        _prefab = prefab;
        // Reuses a CacheListener that the prefab already carries instead of adding a second one.
        _prefabContainListener = _prefab.GetComponent<CacheListener>() != null;

        for (int i = 0; i < initSize; i++)
        {
          _freeInstances.Add(CreateInstance());
        }
      }

      public void Destroy()
      {
        _destroyed = true;
        foreach (GameObject go in _freeInstances)
        {
          Object.Destroy(go);
        }
        _freeInstances.Clear();
        _prefab = null;

        if (onDestroy != null)
        {
          onDestroy();
        }
      }

      public GameObject nextInstance
      {
        get
        {
          if (_destroyed)
          {
            Debug.LogError("Tried get instance from destroyed cache");
            return null;
          }

          GameObject go = null;
          // Unity's overloaded null check treats pooled objects destroyed elsewhere as null, so
          // they are dropped from the list and skipped.
          while (_freeInstances.Count > 0 && go == null)
          {
            int lastIdx = _freeInstances.Count - 1;
            go = _freeInstances[lastIdx];
            _freeInstances.RemoveAt(lastIdx);
          }
          if (go == null)
          {
            go = CreateInstance();
          }
          // If the listener raises onEnable here, TakeFromCache finds nothing to remove, because
          // the instance was already popped.
          go.SetActive(true);
          return go;
        }
      }

      private GameObject CreateInstance()
      {
        GameObject inst = Object.Instantiate(_prefab) as GameObject;
        CacheListener listener = _prefabContainListener ? inst.GetComponent<CacheListener>() : inst.AddComponent<CacheListener>();
        // Deactivated before the handlers are attached, so this first disable does not put the
        // object on the free list. The constructor adds it explicitly, and nextInstance hands it
        // out directly.
        inst.SetActive(false);

        listener.onDisable += () => { ReturnToCache(inst); };
        listener.onEnable += () => { TakeFromCache(inst); };

        return inst;
      }

      private void ReturnToCache(GameObject go)
      {
        if (_destroyed)
        {
          // Instances still in use when the pool was destroyed are destroyed on their way back.
          Object.Destroy(go);
          return;
        }

        _freeInstances.Add(go);
      }

      private void TakeFromCache(GameObject go)
      {
        if (_destroyed)
        {
          return;
        }

        _freeInstances.Remove(go);
      }
    }


    private static Dictionary<GameObject, CacheEntry> _caches = new Dictionary<GameObject, CacheEntry>();

    public static CacheEntry Get(GameObject prefab)
    {
      // initSize matters only when the pool is first created; an existing pool is returned
      // unchanged.
      return Get(prefab, 1);
    }

    public static CacheEntry Get(GameObject prefab, int initSize)
    {
      if (prefab == null)
      {
        return null;
      }

      if (_caches.ContainsKey(prefab))
      {
        return _caches[prefab];
      }

      CacheEntry entry = new CacheEntry(prefab, initSize);
      _caches[prefab] = entry;
      return entry;
    }

    public static void DestroyCache(GameObject prefab)
    {
      if (_caches.ContainsKey(prefab))
      {
        _caches[prefab].Destroy();
        _caches.Remove(prefab);
      }
    }

    public static void DestroyAllCaches()
    {
      foreach (var kv in _caches)
      {
        kv.Value.Destroy();
      }

      _caches.Clear();
    }
  }
}
