/*
 * Turns left mouse presses and releases into drag sessions for entities of one world. A press
 * raycasts for a building or drag-layer object. The object is kept as the shared selection only if
 * it belongs to this world and its cell is not temporarily locked. While a selection exists,
 * Execute fires OnDragStart once, keeps the entity's view under the pointer, and moves cell and
 * merge highlights as the nearby grid cell changes. A release fires OnDragEnd, restores sort layer
 * and cell state, and clears the selection, drag flag and last cell.
 */
using System.Collections.Generic;
using BrataRen.CityMerge.Controls;
using BrataRen.CityMerge.WorldArea;
using UnityEngine;
using UnityEngine.EventSystems;
using BrataRen.CityMerge.Tutorial;

namespace BrataRen.CityMerge.Controllers
{
    /// <summary>
    /// Class that handles input and informs the drag handlers when dragging of a gameobject starts or stops
    /// </summary>
    public class DraggingController :
        IActionReceiver,
        Entitas.IInitializeSystem, Entitas.IExecuteSystem
    {
        /// <summary>
        /// Layer names in the order GetInputTarget prefers them when several objects are hit.
        /// Initialize overwrites this from the world config, so values set earlier are lost.
        /// </summary>
        public string[] layerPriority;

        /// <summary>
        /// Currently selected <see cref="Entity"/>
        /// </summary>
        private Entitas.Entity selectedObject;

        private readonly World _world;
        private MergeHighlighterController mergeHighlightController;

        public DraggingController(World world)
        {
            _world = world;
            mergeHighlightController = _world.MergeHighlightController;
        }

        /// <summary>
        /// Listeners are told of drag start and end in the order they were added. AddDragHandler
        /// keeps each handler in the list only once.
        /// </summary>
        private List<Controls.IDragHandler> dragHandlers = new List<Controls.IDragHandler>();

        /// <summary>
        /// Track if the selected object is being dragged
        /// </summary>
        private bool isDragging = false;

        /// <summary>
        /// Reference to last cell dragged over
        /// </summary>
        private Cell lastCellDrag;

        #region - Initialization -

        /// <summary>
        /// Must run before any drag can begin, because input only reaches OnActionTrigger after
        /// these bindings.
        /// </summary>
        public void Initialize()
        {
            layerPriority = _world.WorldConfig.layerPriority;
            InputManager.Inst.BindReceiver("LeftMouseDown", this);
            InputManager.Inst.BindReceiver("LeftMouseUp", this);
        }

        /// <summary>
        /// Callback for any input action triggers
        /// </summary>
        public bool OnActionTrigger(string actionID, EventSystem current)
        {
            // The return value reports whether the action was handled. Unknown action ids are
            // ignored and return false.
            switch (actionID)
            {
                case "LeftMouseDown":
                    return HandleLeftMouseDown(current);
                case "LeftMouseUp":
                    return HandleLeftMouseUp(current);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Releases are handled through the LeftMouseUp trigger, so action ends are accepted
        /// without doing anything.
        /// </summary>
        public bool OnActionEnd(string actionID, EventSystem current) { return true; }

        #endregion


        /// <summary>
        /// Add a drag handler
        /// </summary>
        public void AddDragHandler(Controls.IDragHandler handler)
        {
            if (!dragHandlers.Contains(handler))
                dragHandlers.Add(handler);
        }


        /// <summary>
        /// Execute every frame to move a selected piece while it is dragged
        /// </summary>
        public void Execute()
        {
            // A selection made by HandleLeftMouseDown is picked up here on the next frame. The
            // isDragging flag keeps OnDragStart to one call per selection, until HandleLeftMouseUp
            // clears it.
            if (selectedObject != null)
            {
                if (!isDragging)
                {
                    isDragging = true;
                    InformStartDrag(selectedObject);
                }
                PositionOnGrid(selectedObject);
                UpdateGridHighlightPosition();
            }
        }

        /// <summary>
        /// Raise the dragstart event to all listeners
        /// </summary>
        private void InformStartDrag(Entitas.Entity entity)
        {
            foreach (var handler in dragHandlers)
                handler.OnDragStart(entity);
        }

        /// <summary>
        /// On Android and iPhone this returns the first touch's position, or (0,0) when no finger
        /// is down. On other platforms it returns the mouse position.
        /// </summary>
        private Vector2 GetFingerTouchHack()
        {
            if (Application.platform == RuntimePlatform.Android
                ||
                Application.platform == RuntimePlatform.IPhonePlayer)
            {
                if (Input.touchCount > 0)
                    return Input.touches[0].position;
            }
            else
                return Input.mousePosition;

            return new Vector2();
        }

        /// <summary>
        /// Position an entity under the cursors current position, in front of the camera
        /// </summary>
        public void PositionOnGrid(Entitas.Entity entity)
        {
            Vector3 position = Camera.main.ScreenToWorldPoint(GetFingerTouchHack());
            // Puts the view one unit along z from the camera, whatever depth ScreenToWorldPoint
            // produced.
            position.z = Camera.main.transform.position.z + 1;
            entity.view.view.transform.position = position;
        }

        /// <summary>
        /// Highlight a grid cell at the current dragging position
        /// </summary>
        private void UpdateGridHighlightPosition()
        {
            var mousePos = GetMouseTerrainPos();
            var cell = _world.GridController.GetNearbyCell(mousePos);

            // Highlighting is only refreshed when the nearby cell differs from last frame's. On
            // the first frame lastCellDrag is null, so only the enter step runs.
            if (cell != lastCellDrag)
            {
                cell.view.GetComponent<GridCellController>().OnDragEnter();
                mergeHighlightController.HighlightMerges(selectedObject);
            }

            // When moving from cell A to cell B, B gets OnDragEnter, then A gets OnDragLeave, and
            // merge highlights are recomputed after each.
            if (lastCellDrag != cell && lastCellDrag != null)
            {
                lastCellDrag.view.GetComponent<GridCellController>().OnDragLeave();
                mergeHighlightController.HighlightMerges(selectedObject);
            }

            // Remembering the cell is what lets the next frame detect a change and lets
            // HandleLeftMouseUp reset its state.
            lastCellDrag = cell;
        }

        public static Vector3 GetMouseTerrainPos()
        {
            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            // The ray only tests the Terrain layer. A miss yields Vector3.zero, so the grid lookup
            // is then made at the world origin.
            if (Physics.Raycast(ray, out hit, float.PositiveInfinity, 1 << LayerMask.NameToLayer("Terrain")))
                return hit.point;
            return Vector3.zero;
        }

        /// <summary>
        /// On mouse down, select an object to drag if valid
        /// </summary>
        public bool HandleLeftMouseDown(EventSystem current)
        {
            // Presses over UI, or while the tutorial forbids dragging, select nothing and report
            // the action as unhandled.
            if (Utils.IsUIObject(current) || !TutorialScriptLibrary.CanGameDrag())
                return false;

            selectedObject = GetInputTarget();

            // A null result also fails this check, so a press on empty ground clears the selection
            // and returns false.
            if (!DoesEntityBelongThisWorld(selectedObject))
            {
                selectedObject = null;
                return false;
            }

            // Entities whose grid cell is temporarily locked cannot be picked up.
            if (selectedObject != null && _world.GridController.IsCellTempLocked(selectedObject.grid.gridPosition))
            {
                selectedObject = null;
                return false;
            }

            // Raises the sprite sort layer to 80 while held. HandleLeftMouseUp puts it back to 10.
            if (selectedObject != null)
                selectedObject.view.SetSpriteRendererSortLayer(80);

            return true;
        }

        /// <summary>
        /// Raycast to find the current clickable object
        /// </summary>
        private Entitas.Entity GetInputTarget()
        {

            var buildingLayerMask = 1 << LayerMask.NameToLayer("Buildings");
            var dragLayerMask = 1 << LayerMask.NameToLayer("DragLayer");
            var draggableLayers = buildingLayerMask | dragLayerMask;

            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit[] hits;
            hits = Physics.RaycastAll(ray, float.PositiveInfinity, draggableLayers);

            // The outer loop is over layerPriority, so priority beats distance. With priority
            // ["DragLayer", "Buildings"] and hits on both layers, the DragLayer object is returned
            // even if the building is nearer. Names other than these two never match, because the
            // raycast mask covers only those layers.
            foreach (string layerName in layerPriority)
            {
                for (int j = 0; j < hits.Length; j++)
                {
                    RaycastHit hit = hits[j];

                    if (hit.collider.gameObject.layer == LayerMask.NameToLayer(layerName))
                    {
                        switch (layerName)
                        {
                            case "Buildings":
                                return _world.WorldManager.GetEntityWithView(hit.transform.gameObject);
                            case "DragLayer":
                                return _world.WorldManager.GetEntityWithView(hit.transform.gameObject);
                        }
                    }
                }
            }

            // Returned when no hit lies on a layer listed in layerPriority.
            return null;
        }

        /// <summary>
        /// End the drag and deselect the current gameobject on mouseup
        /// </summary>
        private bool HandleLeftMouseUp(EventSystem current)
        {
            // A release over UI is ignored only when no drag has started. Once dragging, the drag
            // ends even if the pointer is over UI.
            if (Utils.IsUIObject(current) && !isDragging)
                return false;
            // With no selection from this world, the method returns here without resetting
            // highlights or drag state.
            if (!DoesEntityBelongThisWorld(selectedObject))
                return false;

            if (selectedObject != null)
            {
                selectedObject.view.SetSpriteRendererSortLayer(10);
                InformEndDrag(selectedObject);
            }


            if (lastCellDrag != null)
            {
                // Resets the last hovered cell to its normal look. Otherwise its drag-enter state
                // would stay visible.
                lastCellDrag.view.GetComponent<GridCellController>().SetState(GridCellController.CellState.Normal);
            }


            // Clearing these fields ends the session, so Execute does nothing until the next valid
            // press.
            mergeHighlightController.Clear();
            isDragging = false;
            selectedObject = null;
            lastCellDrag = null;
            return true;
        }

        private bool DoesEntityBelongThisWorld(Entitas.Entity entity)
        {
            // False for null, for entities without a world component, and for entities of another
            // world type.
            return entity != null && entity.hasWorld && entity.world.WorldType == _world.Type;
        }

        /// <summary>
        /// Inform all listeners that a drag has ended
        /// </summary>
        private void InformEndDrag(Entitas.Entity entity)
        {
            foreach (var handler in dragHandlers)
                handler.OnDragEnd(entity);
        }

    }
}
