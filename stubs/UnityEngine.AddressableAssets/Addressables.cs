// Stand-in for Unity Addressables (UnityEngine.AddressableAssets): loads serve the game's content table. Not the library.
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) => new AsyncOperationHandle<TObject> { key = key?.ToString() };
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        internal string key;
        public TObject Result => RoR2.GameContentTable.Load(key, typeof(TObject)) is TObject t ? t : default;
        public TObject WaitForCompletion() => Result;
    }
}
