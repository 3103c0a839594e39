using System.Drawing;
using GTA;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Localization;
using JalraNix.IVVaultMenu.Spawning;

namespace JalraNix.IVVaultMenu.Features
{
    // One-shot actions and per-tick updaters for the Utility page.
    internal sealed class UtilityFeatures
    {
        // The coordinates HUD box, placed at the top right of the screen.
        private const float CoordinatesWidth = 500f;
        private const float CoordinatesHeight = 30f;
        private const float CoordinatesMargin = 20f;
        private const float CoordinatesTop = 14f;

        private readonly MenuSettings _settings;

        private string _coordinatesText;
        private readonly EngineState _engine;

        // Free Camera hides the HUD independently of the Hide HUD setting.
        private bool _freeCameraHud;

        public UtilityFeatures(MenuSettings settings, EngineState engine)
        {
            _settings = settings;
            _engine = engine;
        }

        public void Tick(Ped me)
        {
            // The hide is applied again on every tick, for as long as either flag holds.
            if (_settings.HideHud || _freeCameraHud) SetHudVisible(false);

            // With coordinates off the cached text is left alone. SetShowCoordinates clears it,
            // which stops the drawing.
            if (!_settings.ShowCoordinates) return;
            var pos = me.Position;
            // Format inside culture invariance so the HUD shows dots everywhere, regardless of the
            // player's Windows regional settings.
            _coordinatesText = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "X {0:0.0}   Y {1:0.0}   Z {2:0.0}   H {3:0}", pos.X, pos.Y, pos.Z, me.Heading);
        }

        // Switching Hide HUD off restores the HUD unless Free Camera still hides it.
        public void SetHideHud(bool on)
        {
            // Switching Hide HUD on does nothing here. The hiding happens in the next Tick.
            if (!on && !_freeCameraHud) SetHudVisible(true);
        }

        // Releasing Free Camera restores the HUD only when Hide HUD is off.
        public void SetFreeCameraHud(bool hidden)
        {
            _freeCameraHud = hidden;
            if (hidden)
            {
                SetHudVisible(false);
                return;
            }
            if (!_settings.HideHud) SetHudVisible(true);
        }

        /// <summary>
        /// Turning coordinates back on shows nothing until the next Tick fills the text.
        /// </summary>
        public void SetShowCoordinates(bool on) { if (!on) _coordinatesText = null; }

        // Draws the cached coordinates line in a dark box at the top right of the screen.
        public void DrawCoordinates(GTA.Graphics graphics)
        {
            // The field is read once, so the null check and the draw use the same string.
            var text = _coordinatesText;
            if (text == null) return;

            graphics.Scaling = FontScaling.FontSize;
            var size = Game.Resolution;
            // The box is 500 wide, 20 from the right edge and 14 from the top. On a 1920-wide
            // screen it spans x 1400 to 1900.
            var rect = new RectangleF(size.Width - CoordinatesWidth - CoordinatesMargin, CoordinatesTop,
                                      CoordinatesWidth, CoordinatesHeight);
            graphics.DrawRectangle(rect, Theme.CharcoalGlass);
            graphics.DrawText(text, rect,
                              TextAlignment.Center | TextAlignment.VerticalCenter | TextAlignment.SingleLine,
                              Theme.Ivory, Theme.Current.Toast);
        }

        // A HUD hide that the native accepted is recorded in the engine state.
        private void SetHudVisible(bool on)
        {
            // Only an accepted hide is marked. A show is never recorded, and a refused hide leaves
            // the engine state unchanged.
            if (Natives.SetHudVisible(on) && !on) _engine.Mark("hud");
        }
    }
}
