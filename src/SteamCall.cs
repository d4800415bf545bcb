/*
 * Wraps an asynchronous Steam API call so its callback gets either the real result or, after a
 * timeout, a default result with ioError true. The timeout runs as a coroutine on GameManager. A
 * result stops it, and a timeout sets canceled so a later result is ignored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

public class SteamCall<T>
{
    CallResult<T> callResult;
    SteamCallDelegate<T> callback;
    private T result;
    private bool ioError;
    private bool gotResult;
    private bool canceled;
    Coroutine timeoutCoroutine;

    private SteamCall(SteamAPICall_t handle, SteamCallDelegate<T> callback)
    {
        this.callback = callback;
        callResult = CallResult<T>.Create(HandleResult);
        callResult.Set(handle);
    }

    private void HandleResult(T result, bool ioError)
    {
        if (canceled)
        {
            return;
        }
        if (timeoutCoroutine != null)
        {
            GameManager.Instance.StopCoroutine(timeoutCoroutine);
        }
        gotResult = true;
        this.result = result;
        this.ioError = ioError;
        callback(result, ioError);
    }

    public static SteamCall<T> Call(SteamAPICall_t handle, SteamCallDelegate<T> callback, float timeout = 2f)
    {
        var sc = new SteamCall<T>(handle, callback);
        sc.timeoutCoroutine = GameManager.Instance.StartCoroutine(sc.HandleTimeout(sc, timeout));
        return sc;
    }

    private IEnumerator HandleTimeout(SteamCall<T> steamCall, float timeout)
    {
        yield return new WaitForSeconds(timeout);
        canceled = true;
        // A timeout is reported like an I/O error, so callers need no separate path for it.
        callback(default(T), true);
    }
}
