using System.Collections.Generic;
using PocketCompendium.Core;
using PocketCompendium.Core.Features;
using PocketCompendium.Core.Game;
using PocketCompendium.Core.Settings;
using PocketCompendium.Core.Ui;
using PocketCompendium.Features.BossSkills.Game;
using PocketCompendium.Features.BossSkills.Ui;
using UnityEngine;
using Monster = Il2Cpp.Monster;
using NetworkManagerMMO = Il2Cpp.NetworkManagerMMO;

namespace PocketCompendium.Features.BossSkills
{
    public sealed class BossSkillsFeature : Feature
    {
        private readonly BossSkillsSettings _settings;
        private HudRoot _hud;
        private EnemyDiscovery _discovery;
        private float _scanTimer;
        /// <summary>
        /// Keeps the missing manager error to one log line instead of one per frame.
        /// </summary>
        private bool _reportedMissingNetworkManager;

        /// <summary>Everything the last scan found, kept to drive the panel's "show only engaged" switch between scans.</summary>
        private readonly List<EnemyInfo> _enemies = new();

        public BossSkillsFeature() : base("BossSkills", "Boss skills",
            "Shows the skill cooldowns of the bosses, elites and fabled monsters you're fighting.")
            => _settings = new BossSkillsSettings(Settings);

        public override Sprite Icon => Icons.Swords;

        protected internal override void Enable()
        {
            _hud = new HudRoot(_settings, this);
            _discovery = new EnemyDiscovery(_settings);
            _scanTimer = 0f;
        }

        protected internal override void Disable()
        {
            _hud?.Dispose();
            _hud = null;
            _discovery = null;
            // Cleared so a later Enable never shows enemies from before.
            _enemies.Clear();
        }

        protected internal override void Update()
        {
            if (!GameAccess.InWorld || GameAccess.LocalPlayer == null)
            {
                _hud.SetVisible(false);
                return;
            }

            NetworkManagerMMO network = GameAccess.NetworkManagerMmo;
            if (network == null)
            {
                // Without this cast the game's server time is unreachable and every cooldown below would be unknown,
                // so the whole panel stays down rather than lying about remaining times.
                if (!_reportedMissingNetworkManager)
                {
                    Log.Error("NetworkManager.singleton is not a NetworkManagerMMO, so server time is unknown. The skill panel stays hidden.");
                    _reportedMissingNetworkManager = true;
                }

                _hud.SetVisible(false);
                return;
            }

            // Read once per frame so the scan and the render use the same time.
            double now = GameAccess.ServerTime(network);

            _scanTimer += Time.deltaTime;
            // Enemies are scanned every 0.2 s, about every 12 frames at 60 fps, while the
            // cooldowns are drawn every frame. The reset drops any overshoot past 0.2.
            if (_scanTimer >= 0.2f)
            {
                _scanTimer = 0f;
                bool available = _discovery.Discover(now, _enemies);
                _hud.Reconcile(_enemies);
                // Shown only when discovery could run and found at least one enemy; otherwise the
                // panel hides until the next scan.
                _hud.SetVisible(available && _enemies.Count > 0);
            }

            _hud.RenderTick(now);
        }

        /// <summary>
        /// Leaving the world destroys the ability icons the HUD is holding on to, so the panel must come down before
        /// the next frame renders.
        /// </summary>
        protected internal override void OnSceneUnloaded(string sceneName)
        {
            // Only leaving the World scene hides the panel; other scene unloads leave it as it is.
            if (sceneName == "World") _hud?.SetVisible(false);
        }
    }
}
