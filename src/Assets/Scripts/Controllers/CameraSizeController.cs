/*
 * Keeps the main, drag and UI cameras at the orthographic size and position that the DataProvider
 * stores for the active world. The constructor applies these values at once, so the DataProvider
 * service and all three tagged cameras must exist before it runs. UpdateSizeAndPosition animates
 * to freshly read values with LeanTween, and UpdateSizeAndPositionInstant snaps to them. All three
 * cameras always get the same size, but only the main camera is moved.
 */
using BrataRen.CityMerge.Data;
using UnityEngine;
using BrataRen.Framework.Services;

namespace BrataRen.CityMerge.Controllers {
    public class CameraSizeController : Entitas.IInitializeSystem {

        DataProvider dataProvider;
        Camera mainCamera;
        Camera dragCamera;
        Camera uiCamera;

        private float currCameraSize;
        private float currXPos;
        private float currYPos;

        public Camera MainCamera
        {
            get { return mainCamera; }
            private set { mainCamera = value; }
        }

        public CameraSizeController()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            currCameraSize = dataProvider.GetCameraSize( WorldArea.World.ActiveWorld );
            currXPos = dataProvider.GetCameraXPosition(WorldArea.World.ActiveWorld);
            currYPos = dataProvider.GetCameraYPosition(WorldArea.World.ActiveWorld);

            mainCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
            dragCamera = GameObject.FindGameObjectWithTag("DragCamera").GetComponent<Camera>();
            uiCamera = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
            mainCamera.orthographicSize = currCameraSize;
            dragCamera.orthographicSize = currCameraSize;
            uiCamera.orthographicSize = currCameraSize;
            mainCamera.transform.position = new Vector3(
                                       currXPos, currYPos, mainCamera.transform.position.z
                                    );
        }

        public void Initialize()
        {
        }

        public void UpdateSizeAndPosition()
        {
            var cameraSize = dataProvider.GetCameraSize(WorldArea.World.ActiveWorld);
            // Passing true stops any running tween on the main camera object and fires its
            // onComplete, so a zoom or pan from an earlier call ends instead of competing with the
            // new ones. It must run before the new tweens are created, or it would cancel them
            // too.
            LeanTween.cancel(mainCamera.gameObject, true);
            // The tween starts from the size the main camera shows now, so an interrupted zoom
            // continues from where it stopped. For example, from 5 to 8 over cameraZoomOutTime,
            // each update writes the same in-between value, such as 6.5, to all three cameras.
            LeanTween.value(
                mainCamera.gameObject,
                mainCamera.orthographicSize,
                cameraSize,
                dataProvider.GetSingleData<GameConfig>("Data/gameConfig").cameraZoomOutTime
            ).setOnUpdate(
                (float value) => {
                    mainCamera.orthographicSize = value;
                    dragCamera.orthographicSize = value;
                    uiCamera.orthographicSize = value;
                }
            ).setOnComplete(() => {
                currCameraSize = cameraSize;
            });

            var cameraXPos = dataProvider.GetCameraXPosition(WorldArea.World.ActiveWorld);
            var cameraYPos = dataProvider.GetCameraYPosition(WorldArea.World.ActiveWorld);
            // Only Y is tweened. Every update also sets X to the target, so the camera jumps
            // sideways on the first frame and then glides vertically over the same duration as the
            // zoom.
            LeanTween.value(
                mainCamera.gameObject,
                mainCamera.transform.position.y,
                cameraYPos,
                dataProvider.GetSingleData<GameConfig>("Data/gameConfig").cameraZoomOutTime
            ).setOnUpdate(
                (float value) => {
                    mainCamera.transform.position = new Vector3(
                                                cameraXPos, value, mainCamera.transform.position.z
                                            );
                }
            ).setOnComplete(
                () => {
                    currYPos = cameraYPos;
                }
            );
        }

        //update camera size and position instantly
        public void UpdateSizeAndPositionInstant()
        {
            var cameraSize = dataProvider.GetCameraSize(WorldArea.World.ActiveWorld);
            // This call has no completion flag, so running tweens stop without their onComplete
            // callbacks; the fields are set directly below instead.
            LeanTween.cancel(mainCamera.gameObject);
            currCameraSize = cameraSize;
            mainCamera.orthographicSize = cameraSize;
            dragCamera.orthographicSize = cameraSize;
            uiCamera.orthographicSize = cameraSize;


            var cameraXPos = dataProvider.GetCameraXPosition(WorldArea.World.ActiveWorld);
            var cameraYPos = dataProvider.GetCameraYPosition(WorldArea.World.ActiveWorld);
            currYPos = cameraYPos;
            mainCamera.transform.position = new Vector3(
                                        cameraXPos, cameraYPos, mainCamera.transform.position.z
                                    );
        }
    }
}
