/*
 * Derby HUD part that adds nothing to DerbyHudPart's behaviour.
 */
namespace Derby.UI.HudParts
{
    using DerbyBase.Gameplay.GameModes.Derby.Hud;

    public class MainHudPart : DerbyHudPart
    {

    }
}
