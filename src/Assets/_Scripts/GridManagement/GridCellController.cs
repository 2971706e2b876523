/*
 * Drives the look of one grid cell by switching its child sprite renderers between locked,
 * unlocked, drag-highlight and merge-highlight looks. SetUnlocked stores the unlock flag in the
 * component, and SetState reads it, so each state shows what suits the last unlock call; Hidden is
 * the one state that ignores it. SetSortOrder layers the overlays above the base sprites.
 */
using UnityEngine;

public class GridCellController : MonoBehaviour
{
    public SpriteRenderer highlightRenderer;
    public SpriteRenderer lockedCellRenderer;
    public SpriteRenderer unlockedCellRenderer;
    public SpriteRenderer mergeHighlight;
    public SpriteRenderer partyHighlight;
    public ParticleSystem partyStarsParticle;

    public enum CellState
    {
        Normal,
        MergeHighlighted,
        Highlighted,
        Hidden
    }

    private CellState cellState;
    private bool isUnlocked;

    public void SetSortOrder(int order)
    {
        highlightRenderer.sortingOrder = order;
        lockedCellRenderer.sortingOrder = order;
        unlockedCellRenderer.sortingOrder = order;
        // The merge highlight draws one order above the base sprites; for example, order 5 gives 5
        // for the base sprites, 6 for the merge and party highlights, and 7 for the stars.
        mergeHighlight.sortingOrder = order + 1;
        // Party visuals are optional on a cell, so their layering is set only when both are
        // assigned.
        if (partyStarsParticle != null && partyHighlight != null) {
            partyStarsParticle.GetComponent<Renderer>().sortingOrder = order + 2;
            partyHighlight.GetComponent<Renderer>().sortingOrder = order + 1;
        }
    }

    public void SetUnlocked(bool unlocked, bool triggerFX = true)
    {
        isUnlocked = unlocked;
        unlockedCellRenderer.gameObject.SetActive(isUnlocked);
        lockedCellRenderer.gameObject.SetActive(!isUnlocked);
        // While the cell is locked, the highlight overlays are switched on; unlocking turns them
        // off, and the party stars are switched off either way.
        highlightRenderer.gameObject.SetActive(!isUnlocked);
        mergeHighlight.gameObject.SetActive(!isUnlocked);
        if (partyStarsParticle != null) {
            partyStarsParticle.gameObject.SetActive(false);
        }

        // Pass false to update the look without spawning the pooled unlock effect, which is placed
        // at the cell's position.
        if (triggerFX)
        {
            var fx = BrataRen.Framework.Services.ServiceLocator.Instance.GetService<BrataRen.Framework.Pooling.PoolProvider>().RequestGameObject("unlockZoneFX");
            fx.transform.position = transform.position;   
        }
    }

    public void OnDragEnter()
    {
        SetState(CellState.Highlighted);
    }

    public void OnDragLeave()
    {
        SetState(CellState.Normal);
    }

    public void SetAsPartyHouse(bool value) {
        partyStarsParticle.gameObject.SetActive(value);
    }

    public void SetState(CellState state)
    {
        cellState = state;
        switch (cellState)
        {
            // Restores the base sprite for the stored unlock flag; overlays are hidden only on
            // unlocked cells, so a locked cell keeps them.
            case CellState.Normal:
                unlockedCellRenderer.gameObject.SetActive(isUnlocked);
                lockedCellRenderer.gameObject.SetActive(!isUnlocked);
                if (isUnlocked)
                {
                    highlightRenderer.gameObject.SetActive(false);
                    mergeHighlight.gameObject.SetActive(false);
                }
                break;

            case CellState.Highlighted:
                // Highlights show only on unlocked cells; on a locked cell this call hides the
                // overlay instead.
                highlightRenderer.gameObject.SetActive(isUnlocked);
                break;

            case CellState.MergeHighlighted:
                mergeHighlight.gameObject.SetActive(isUnlocked);
                break;

            case CellState.Hidden:
                // Forces the locked look without changing isUnlocked, so a later Normal brings
                // back the real state.
                lockedCellRenderer.gameObject.SetActive(true);
                unlockedCellRenderer.gameObject.SetActive(false);
                highlightRenderer.gameObject.SetActive(false);
                mergeHighlight.gameObject.SetActive(false);
                break;

            default:
                break;
        }
    }
}
