/*
 * One map pin: a transparent clickable box holding a hover ring, a round portrait and a timer tag,
 * all placed on the map's layer. The owner positions it through Rect, calls Show to redraw
 * portrait, tag and tooltip from a tracked monster, and calls UpdateHover each frame to light the
 * ring while the pointer is over it.
 */
using PocketCompendium.Core.Game;
using PocketCompendium.Core.Text;
using PocketCompendium.Core.Tracking;
using PocketCompendium.Core.Ui;
using UnityEngine;
using UnityEngine.UI;

namespace PocketCompendium.Features.MapPins
{
    internal sealed class PinView
    {
        private const float Size = 30f;

        private static readonly Color TagBackground = new(0.039f, 0.047f, 0.063f, 0.90f);
        private static readonly Color TagEdge = new(1f, 1f, 1f, 0.16f);
        private static readonly Color HoverRing = new(1f, 1f, 1f, 0.9f);

        private readonly RoundPortraitView _portrait;
        private readonly Image _hover;
        private readonly Image _tag;
        private readonly Label _time;
        private readonly Il2Cpp.UIShowToolTip _tooltip;

        public PinView(RectTransform parent, int layer)
        {
            var root = HudFactory.Box("PC_MapPin", parent, Color.clear);
            root.raycastTarget = true;
            root.gameObject.layer = layer;
            Rect = root.rectTransform;
            // Size sets the pin square; the hover ring is drawn 4 larger, so 34 by 34, to show
            // around the portrait.
            Rect.sizeDelta = new Vector2(Size, Size);

            var button = root.gameObject.AddComponent<Button>();
            // The Button has no visual transition, so the pin's look changes only through the
            // hover ring.
            button.transition = Selectable.Transition.None;

            _tooltip = root.gameObject.AddComponent<Il2Cpp.UIShowToolTip>();

            _hover = HudFactory.Tinted("hover", Rect, Shapes.Disc, HoverRing);
            _hover.rectTransform.sizeDelta = new Vector2(Size + 4f, Size + 4f);
            _hover.enabled = false;

            _portrait = new RoundPortraitView(Rect, Size, 2f, 0f);

            _tag = HudFactory.Sliced("tag", Rect, Shapes.Rounded, TagBackground, 0.45f);
            HudFactory.Stretch(HudFactory.Sliced("edge", _tag.rectTransform, Shapes.RoundedOutline, TagEdge, 0.45f), Vector2.zero, Vector2.zero);

            _time = HudFactory.Label("time", _tag.rectTransform, 11.5f, Color.white, Align.Center, bold: true);
            HudFactory.Stretch(_time.Rect, new Vector2(4f, 0f), new Vector2(-4f, 0f));

            // Children made by the factories, inactive ones included, are moved onto the same
            // layer as the root.
            foreach (var transform in Rect.GetComponentsInChildren<Transform>(true)) transform.gameObject.layer = layer;
        }

        public RectTransform Rect { get; }
        public bool Used { get; set; }

        public void SetActive(bool active)
        {
            if (Rect.gameObject.activeSelf != active) Rect.gameObject.SetActive(active);
        }

        public void Show(TrackedMonster monster, double now, bool watched)
        {
            var state = monster.State;
            bool discovered = MonsterTooltip.Discovered(monster.Key);

            // A monster that is not up is drawn down, an undiscovered one as a silhouette, and the
            // sweep shows the remaining time from the monster's rules.
            _portrait.Set(GameAccess.Portrait(monster.Definition), GameAccess.TierColor(monster.Tier), down: !state.IsUp, silhouette: !discovered,
                sweep: StateText.Remaining(in state, monster.Rules, now));
            _portrait.SetGlow(state.IsUp);

            // The tag only shows for a monster that is down and has a timer to show; Seen and
            // NotSeen get none.
            bool showTime = !state.IsUp && state.State is not (SpawnState.Seen or SpawnState.NotSeen);
            _tag.gameObject.SetActive(showTime);
            if (showTime)
            {
                _time.Value = StateText.Caption(in state, now);

                var label = _tag.rectTransform;
                // Tag width follows the text: a caption 31.2 wide rounds up to 32 and gains 10 of
                // padding, giving 42; with its pivot at the top it hangs 12 below the pin's
                // centre.
                float width = Mathf.Ceil(_time.PreferredWidth) + 10f;
                label.anchorMin = label.anchorMax = new Vector2(0.5f, 0.5f);
                label.pivot = new Vector2(0.5f, 1f);
                label.sizeDelta = new Vector2(width, 18f);
                label.anchoredPosition = new Vector2(0f, -12f);
            }

            _tooltip.text = MonsterTooltip.Build(monster, now, discovered, watched);
        }

        public bool UpdateHover()
        {
            bool over = Pointer.Over(Rect);
            _hover.enabled = over;
            return over;
        }
    }
}
