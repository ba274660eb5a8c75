/*
 * Each public, parameterless method loads one scene by name and replaces the current scene; each
 * name must match a scene in the build settings.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelChange : MonoBehaviour
{
    public void ChangeToLevel1()
    {
        // Level 1 is the scene named SampleScene.
        SceneManager.LoadScene("SampleScene");
    }
    public void ChangeToLevel2()
    {
        SceneManager.LoadScene("Level2");
    }
    public void ChangeToLevel3()
    {
        SceneManager.LoadScene("Level3");
    }
    public void ChangeToLevelMenu()
    {
        SceneManager.LoadScene("levelscene");
    }
    public void ChangeToStartScene()
    {
        SceneManager.LoadScene("startScene");
    }
    public void ChangeToIntroScene()
    {
        SceneManager.LoadScene("Intro");
    }

}
