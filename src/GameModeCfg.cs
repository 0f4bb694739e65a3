/*
 * Holds a game mode's config: its id, scene names and a time limit, printed by id.
 */
using UnityEngine;

#region DATA:
public class GameModeCfg
{
    public string id;
    public string[] scenes;
    public float timeLimit = 5f;

    public override string ToString()
    {
        return string.Format("[GameModeCfg] id={0}", this.id);
    }
}
#endregion
