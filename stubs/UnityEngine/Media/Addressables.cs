// Stand-in for Addressables' AssetReference and ResourceManagement's AsyncOperationHandle. Nothing is loaded from
// disk: the host gives a reference its asset with SetAsset(asset). LoadAssetAsync returns a handle that is done
// once the reference has its asset (at once if it already had it, else when SetAsset is called). A handle is an
// IEnumerator that runs until it is done, so a coroutine can yield on it.
using System;
using System.Collections;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets {
    [Serializable]
    public class AssetReference {
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object {
        [SerializeField] TObject asset;
        [NonSerialized] AsyncOperationState<TObject> operation;

        public AsyncOperationHandle<TObject> LoadAssetAsync() {
            if (operation == null) {
                operation = new AsyncOperationState<TObject>();
                if (asset != null) {
                    operation.Complete(asset);
                }
            }
            return new AsyncOperationHandle<TObject>(operation);
        }

        public void SetAsset(TObject asset) {
            this.asset = asset;
            if (operation != null) {
                operation.Complete(asset);
            }
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations {
    internal sealed class AsyncOperationState<TObject> {
        public bool IsDone;
        public TObject Result;

        public void Complete(TObject result) {
            Result = result;
            IsDone = true;
        }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator {
        readonly AsyncOperationState<TObject> operation;

        internal AsyncOperationHandle(AsyncOperationState<TObject> operation) {
            this.operation = operation;
        }

        public bool IsDone => operation != null && operation.IsDone;

        public TObject Result => operation != null ? operation.Result : default;

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext() => !IsDone;

        void IEnumerator.Reset() {
        }
    }
}
