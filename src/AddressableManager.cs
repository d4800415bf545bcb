/*
 * Singleton holding an addressable asset reference to an audio clip.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class AddressableManager : Singleton<AddressableManager>
{
    public AssetReferenceT<AudioClip> SurvivalMusic;
}
