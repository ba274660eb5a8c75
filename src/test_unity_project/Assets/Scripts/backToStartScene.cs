/*
 * Loads the scene named startScene, replacing the scene that is currently open.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class backToStartScene : MonoBehaviour
{
    public void startScene()
    {
        SceneManager.LoadScene("startScene");
    }
}
