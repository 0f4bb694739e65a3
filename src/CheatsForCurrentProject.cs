/*
 * Concrete cheat panel for this game. It registers grouped cheats, in display order, that add to
 * or reset soft and hard currency, experience and level, wipe the save, toggle the debug console
 * and call social sign-in. The cheats act on the shared Env.user and Env.configs state.
 */
using UnityEngine;

using ZenriRo.WarOfPlanes;

public class CheatsForCurrentProject : CheatsController
{
  void Awake()
  {
    // Forwards to the base so that cheat registration and screen scaling still happen.
    base.Awake();
  }

  void Start()
  {
    base.Start();
  }

  protected override void RegisterCheatsInUI()
  {
    RegisterCheatInUI("Toggle Console", ToggleConsole, 0f);
    // Separator rows carry no action, and the base draws them as labels.
    RegisterCheatInUI("Add", null, 0f, true);
    RegisterCheatInUI("Add 1000 SC", AddSC, 1000);
    RegisterCheatInUI("Add 100 HC", AddHC, 100);
    RegisterCheatInUI("Add 1000 XP", AddXP, 1000);
    RegisterCheatInUI("Add 1 level", AddLevel, 0);
    RegisterCheatInUI("Reset", null, 0f, true);
    RegisterCheatInUI("Reset SC", ResetSC, 0f);
    RegisterCheatInUI("Reset HC", ResetHC, 0f);
    RegisterCheatInUI("Reset level", ResetToLevel, 1f);
    RegisterCheatInUI("Reset save", DeleteSave, 0f);
    RegisterCheatInUI("Other", null, 0f, true);
    RegisterCheatInUI("Autificate In Social", AutificateInSocial, 0f);
    RegisterCheatInUI("Show achievements", ShowAchievements, 0f);
  }

  private void AddSC(float sc)
  {
    Env.user.scAmount += (int)sc;
  }
  
  private void AddHC(float hc)
  {
    Env.user.hcAmount += (int)hc;
  }

  // XP

  private void AddXP(float param)
  {
    Env.user.currentXP += param;
  }
  private void AddLevel(float param)
  {
    int additionalXP = 10;
    // Sets XP to ten above the requirement in the reward entry indexed by the current level. The
    // level field itself is left unchanged, and the parameter is ignored.
    Env.user.currentXP = Env.configs.rewards[Env.user.level].xpRequired + additionalXP;
  }

  // Reset

  private void ResetSC(float param)
  {
    Env.user.scAmount = (int)param;
  }
  private void ResetHC(float param)
  {
    Env.user.hcAmount = (int)param;
  }

  private void ResetToLevel(float param)
  {
    Env.user.level = (int)param;
    // Reward entries are indexed from zero, so level 1 takes the requirement of entry 0.
    Env.user.currentXP = Env.configs.rewards[(int)param - 1].xpRequired;
  }

  private void DeleteSave(float param)
  {
    PlayerPrefs.DeleteAll();
    // Clears every PlayerPrefs key, then reloads the scene named "boot".
    Application.LoadLevel("boot");
  }

  private void ToggleConsole(float param)
  {
    DebugConsole.instance.Toggle();
    // Also closes the cheat window after toggling the console.
    HideCheatWindow();
  }

  #region Social methods

  private void AutificateInSocial(float param)
  {
    GooglePlayGames.PlayGamesPlatform.Activate();

    UnityEngine.Social.localUser.Authenticate((bool success) =>
    {
      // Only the outcome of the sign-in is logged; nothing else reacts to it here.
      Debug.Log("Social.localUser.Authenticate: " + success);
    });
  }

  private void ShowAchievements(float param)
  {
    UnityEngine.Social.ShowAchievementsUI();
  }
  #endregion

}
