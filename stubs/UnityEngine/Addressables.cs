// Stand-in for the engine (UnityEngine): UnityEngine.AddressableAssets and ResourceManagement.AsyncOperations, a key -> asset registry
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static partial class Addressables
    {
        static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();

        // Stand-in only: the game stand-in registers its placeholder assets here.
        public static void Register(string key, Object asset) => registry[key] = asset;

        /// <summary>
        /// Completes at once from Register only, keyed by key.ToString(); Addressables loads from
        /// its catalogs in the background, leaving Status None until done.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            Object asset = key != null && registry.TryGetValue(key.ToString(), out Object a) ? a : null;
            T result = asset is T t ? t : asset is GameObject go && !typeof(GameObject).IsAssignableFrom(typeof(T)) ? go.GetComponent<T>() : default;
            return new AsyncOperationHandle<T>(result);
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public partial struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(TObject result)
        {
            Result = result;
            Status = result != null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
        }

        public TObject Result { get; }
        public AsyncOperationStatus Status { get; }
        public TObject WaitForCompletion() => Result;
    }
}
