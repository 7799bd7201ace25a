/*
 * Singleton that checks once per frame for the signed-in game-services user and its avatar image,
 * then passes the image and user name to the callback. If timeOut seconds of frame time pass
 * first, it only logs a warning and never calls the callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using EasyMobile;

public class GameServicesGetAvatar : Singleton<GameServicesGetAvatar>
{
    public float timeOut = 5;

    protected GameServicesGetAvatar()
    {
    }

    public void GetAvatar(UnityAction<Texture2D, string> callback)
    {
        StartCoroutine(getAvatar(callback));
    }

    IEnumerator getAvatar(UnityAction<Texture2D, string> callback)
    {
        float timer = 0;
        while ((GameServices.LocalUser == null || GameServices.LocalUser.image == null) && timer < timeOut)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        if (GameServices.LocalUser == null || GameServices.LocalUser.image == null)
        {
            Debug.LogWarning("GameServicesGetAvatar:TimeOut");
        }
        else
        {
            callback(GameServices.LocalUser.image, GameServices.LocalUser.userName);
        }
    }
}
