/*
 * Draws a pin for each tracked monster of the player's zone onto the open local map, placing it
 * each frame by projecting its world position through the quest tracker's map camera. Pins are
 * PinView objects kept by monster key and reused, and ones not placed this frame are hidden rather
 * than destroyed. All pins live in one overlay container that is created on first show and
 * destroyed by Disable. Clicking a pin toggles it on the watchlist, or with Shift opens its
 * bestiary page.
 */
using PocketCompendium.Core.Features;
using PocketCompendium.Core.Game;
using PocketCompendium.Core.Tracking;
using PocketCompendium.Core.Ui;
using PocketCompendium.Features.BestiaryPages;
using UnityEngine;
using UnityEngine.UI;

namespace PocketCompendium.Features.MapPins
{
    public sealed class MapPinsFeature : Feature
    {
        private const int MaplessZone = 23;

        private RectTransform _container;
        private readonly System.Collections.Generic.Dictionary<string, PinView> _pins = new();
        /// <summary>
        /// Tracker version the pins were last drawn for; Enable and a watchlist toggle set it to -1
        /// to ask for a redraw of every pin.
        /// </summary>
        private int _version = -1;

        public MapPinsFeature() : base("MapPins", "Map pins",
            "Marks the bosses, elites and fabled monsters in your zone on the map, with their respawn timers.") { }

        public override Sprite Icon => Icons.MapPin;
        public override bool UsesTracker => true;

        protected internal override void Enable()
        {
            _version = -1;
        }

        protected internal override void Disable()
        {
            if (_container != null) UnityEngine.Object.Destroy(_container.gameObject);
            _container = null;
            _pins.Clear();
        }

        protected internal override void Update()
        {
            var tracker = Tracker.Current;
            var player = GameAccess.LocalPlayer;
            var map = Il2Cpp.UIMap.singleton;
            var quests = Il2Cpp.UIQuestTracking.singleton;

            // Every condition must hold: a ready tracker that has not failed, a local player
            // outside MaplessZone, and the map panel, local map and map camera all present and
            // active.
            bool show = tracker != null && tracker.Ready && !tracker.Failed
                        && player != null && map != null && map.localMap != null
                        && map.panel.activeSelf && map.localMap.enabled
                        && player.idZone != MaplessZone
                        && quests != null && quests.mapCamera != null;

            if (_container != null && _container.gameObject.activeSelf != show) _container.gameObject.SetActive(show);
            if (!show) return;

            if (_container == null) CreateContainer(map.localMap);

            // Portrait, timer and tooltip are only redrawn when the tracker's version changes or a
            // pin is new or shown again. Positions are set every frame because the map view moves.
            bool rebuild = tracker.Version != _version;
            _version = tracker.Version;

            var camera = quests.mapCamera;
            var viewport = map.localMap.rectTransform.rect;
            var watchlist = Watchlist.Current;

            TrackedMonster clicked = null;

            // Mark and sweep: every pin starts unused, is marked when placed below, and pins still
            // unmarked after the loop are hidden.
            foreach (var pin in _pins.Values) pin.Used = false;

            foreach (var monster in tracker.Monsters)
            {
                if (monster.Zone != player.idZone) continue;

                var world = monster.Position;
                // z below zero is behind the camera; x or y outside 0 to 1 is off the map view,
                // and such monsters get no pin this frame.
                var viewport01 = camera.WorldToViewportPoint(new Vector3(world.x, world.y, 0f));
                if (viewport01.z < 0f || viewport01.x < 0f || viewport01.x > 1f || viewport01.y < 0f || viewport01.y > 1f)
                    continue;

                if (!_pins.TryGetValue(monster.Key, out var pin))
                {
                    pin = new PinView(_container, map.localMap.gameObject.layer);
                    _pins[monster.Key] = pin;
                    rebuild = true;
                }

                pin.Used = true;
                bool redraw = rebuild || !pin.Rect.gameObject.activeSelf;
                pin.SetActive(true);
                // Scales the 0 to 1 viewport point into the map image's rect: for a rect starting
                // at -100 and 200 wide, x 0.25 gives -100 + 0.25 * 200 = -50.
                pin.Rect.anchoredPosition = new Vector2(
                    viewport.xMin + viewport01.x * viewport.width,
                    viewport.yMin + viewport01.y * viewport.height);

                if (redraw)
                    pin.Show(monster, tracker.Now, watchlist.Contains(monster.Key));

                // Only one click is kept per frame; if several pins report one, the last in
                // tracker order wins.
                if (pin.UpdateHover() && Pointer.Clicked(pin.Rect)) clicked = monster;
            }

            foreach (var pin in _pins.Values) if (!pin.Used) pin.SetActive(false);

            if (clicked is null) return;

            if (Pointer.Shift) BestiaryPageOpener.Open(clicked.Definition);
            else
            {
                watchlist.Toggle(clicked.Key);
                // Resetting the version makes the next frame redraw every pin, so the toggled
                // pin's tooltip shows its new watched state.
                _version = -1;
            }
        }

        private void CreateContainer(RawImage localMap)
        {
            _container = HudFactory.Rect("PC_MapPins", localMap.rectTransform).GetComponent<RectTransform>();
            _container.gameObject.layer = localMap.gameObject.layer;
            HudFactory.Stretch(_container, Vector2.zero, Vector2.zero);
            _container.SetAsLastSibling();

            // The map's own canvas is pixel perfect, which would snap the pins to whole pixels and make
            // them judder as the player moves. An overriding canvas keeps them subpixel smooth.
            var mapCanvas = localMap.canvas;
            var canvas = _container.gameObject.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.overridePixelPerfect = true;
            // Sorted one above the map's canvas, or at 1 when the map has none, so pins draw over
            // the map; the raycaster lets them receive pointer events.
            canvas.sortingOrder = (mapCanvas != null ? mapCanvas.sortingOrder : 0) + 1;
            _container.gameObject.AddComponent<GraphicRaycaster>();
        }
    }
}
