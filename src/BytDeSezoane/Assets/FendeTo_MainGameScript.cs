/*
 * Ends a chapter game once by queuing its outcome video, chosen from the active scene name, and
 * loading the VideoPlayer scene.
 */
using UnityEngine;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Interface.Events;
using EduUtils.Interface.Navigation;
using EduUtils.Interface;
using UnityEngine.SceneManagement;

public class FendeTo_MainGameScript : MonoBehaviour
{
    protected bool gameIsDead = false;
    public virtual void die(int state)
    {
        // The flag makes repeated calls log a warning and return.
        if (gameIsDead)
        {
            Debug.LogWarning("Cannot call die more than 1 time!!!");
            return;
        }
        gameIsDead = true;

        string capitol = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Replace("cap", "").Replace("game", "");
        // Scene cap2game1 with state 1 yields c2o1g.mp4; any other state gives c2o1b.mp4.
        MovieConfig.Create("c" + capitol[0] + "o" + capitol[1] + (state == 1 ? "g" : "b") + ".mp4",
            "Interface", SceneManager.GetActiveScene().name,
            true, true, true, true, false, MovieConfig.MovieType.NORMAL, true);

        Navigator.getInstance().LoadLevel("VideoPlayer");
    }
}
