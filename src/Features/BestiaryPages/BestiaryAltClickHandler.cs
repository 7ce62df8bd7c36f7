/*
 * Each frame, this checks for a fresh left click made while either Alt key is held, with the local
 * player active and the pointer off the UI. It turns the cursor into a world point on the z = 0
 * plane and picks a monster there. Picking tries three contact filters in turn. Within one filter
 * it keeps the monster whose sorting order draws on top, and hands that monster to
 * BestiaryPageOpener.Open.
 */
using Il2Cpp;
using PocketCompendium.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

namespace PocketCompendium.Features.BestiaryPages;

/// <summary>
/// Opens the Bestiary page of the topmost monster under the cursor on Alt + left click.
/// </summary>
internal static class BestiaryAltClickHandler
{
    internal static void Update()
    {
        Mouse mouse = Mouse.current;
        Keyboard keyboard = Keyboard.current;
        if (mouse == null || keyboard == null)
        {
            return;
        }

        bool altHeld = keyboard.leftAltKey.isPressed || keyboard.rightAltKey.isPressed;
        if (!mouse.leftButton.wasPressedThisFrame || !altHeld)
        {
            return;
        }

        if (!GameManager.isLocalPlayerActive || GameManager.isPointerOverUI)
        {
            return;
        }

        Camera? camera = Camera.main;
        // Camera.main is null when no enabled camera is tagged MainCamera, so the map UI's camera
        // serves as the fallback.
        if (camera == null && UIMap.singleton != null)
        {
            camera = UIMap.singleton.MainCamera;
        }

        if (camera == null)
        {
            return;
        }

        Vector2 screen = mouse.position.ReadValue();
        // A screen z of 0 puts the point at the camera's own depth, so z is reset afterwards; the
        // point is passed on as a Vector2, leaving only x and y for the overlap test.
        Vector3 world = camera.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0));
        world.z = 0;

        if (TryPickMonster(world, out Monster? monster))
        {
            BestiaryPageOpener.Open(monster!);
        }
    }

    private static bool TryPickMonster(Vector2 world, out Monster? monster)
    {
        // The search stops at the first filter whose layers yield any monster, so a monster hit
        // under the clickable filter wins even if a monster found only by a later filter would
        // sort higher.
        return TryPickMonster(world, GameManager.clickableFilter, out monster)
            || TryPickMonster(world, GameManager.noFilter, out monster)
            || TryPickMonster(world, GameManager.monsterFilter, out monster);
    }

    private static bool TryPickMonster(Vector2 world, ContactFilter2D filter, out Monster? monster)
    {
        monster = null;

        // Only the filter's layer mask is used here; its other contact settings play no part in
        // the overlap test.
        Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<Collider2D> hits =
            Physics2D.OverlapPointAll(world, filter.layerMask.value);

        int topOrder = int.MinValue;
        foreach (Collider2D collider in hits)
        {
            if (collider == null)
            {
                continue;
            }

            Monster? candidate = collider.GetComponentInParent<Monster>();
            if (candidate == null)
            {
                continue;
            }

            int order = GetSortingOrder(candidate.transform);
            // Using >= means that on equal order the later hit in the array wins; with orders 3,
            // 5, 5, the second 5 is chosen.
            if (monster == null || order >= topOrder)
            {
                monster = candidate;
                topOrder = order;
            }
        }

        return monster != null;
    }

    /// <summary>
    /// A SortingGroup on the monster or an ancestor takes precedence over a SpriteRenderer's order,
    /// since a group's order governs everything beneath it; with neither, the order counts as 0.
    /// </summary>
    private static int GetSortingOrder(Transform transform)
    {
        SortingGroup? group = transform.GetComponentInParent<SortingGroup>();
        if (group != null)
        {
            return group.sortingOrder;
        }

        SpriteRenderer? sprite = transform.GetComponentInParent<SpriteRenderer>();
        return sprite != null ? sprite.sortingOrder : 0;
    }
}
