/*
 * Follows a target object each LateUpdate: the camera keeps the position offset it had from the
 * target at Start, widens its field of view as it moves faster, and is then pushed back inside
 * borders read from a LevelBordersOld component on an object named "LevelBorders". Without a
 * target at Start the component disables itself; without the borders object the camera is never
 * clamped.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class CameraFollower : MonoBehaviour
    {
        public GameObject objectToFollow;

        Vector3 cameraOffset;

        Transform thisGOTransform;

        float prevFOV;

        public float minSpeedToFOV = 7.0f;
        public float maxSpeedToFOV = 30.0f;

        public float minFov = 30;
        public float maxFov = 90;

        public float maxFOVChangePerFrame = 1;

        Vector3 prevCameraPosition = new Vector3(0, 0, 0);

        LevelBordersOld currentLevelBorders;

        void Start()
        {
            if (objectToFollow == null)
            {
                enabled = false;
                return;
            }

            thisGOTransform = gameObject.transform;

            prevFOV = gameObject.camera.fieldOfView;

            // Captured once, so the camera's starting placement in the scene sets the follow
            // distance for the rest of play.
            cameraOffset = thisGOTransform.position - objectToFollow.transform.position;

            GetLevelBorders();

        }

        void GetLevelBorders()
        {
            GameObject foundObj = GameObject.Find("LevelBorders");

            if (foundObj != null)
            {
                currentLevelBorders = foundObj.GetComponent<LevelBordersOld>();
            }
            else
            {
                Debug.LogWarning("LevelBorders object is expected");
            }
        }

        void CheckBorders()
        {
            if (currentLevelBorders == null)
                return;

            Vector3 savedCameraPosition = thisGOTransform.position;

            // Each border is moved inward by the camera offset on its axis, so the camera centre
            // stops that far from the level edge.
            float leftBorder = currentLevelBorders.horizontalBorderLeft + currentLevelBorders.cameraHorizontalOffset;
            if (thisGOTransform.position.x < leftBorder)
            {
                savedCameraPosition.x = leftBorder;
            }


            float rightBorder = currentLevelBorders.horizontalBorderRight - currentLevelBorders.cameraHorizontalOffset;
            if (thisGOTransform.position.x > rightBorder)
            {
                savedCameraPosition.x = rightBorder;
            }

            float topBorder = currentLevelBorders.verticalBorderTop - currentLevelBorders.cameraVerticalOffset;
            if (thisGOTransform.position.y > topBorder)
            {
                savedCameraPosition.y = topBorder;
            }

            float bottomBorder = currentLevelBorders.verticalBorderBottom + currentLevelBorders.cameraVerticalOffset;
            if (thisGOTransform.position.y < bottomBorder)
            {
                savedCameraPosition.y = bottomBorder;
            }

            thisGOTransform.position = savedCameraPosition;
        }

        /// <summary>
        /// Speed maps linearly from [minSpeedToFOV, maxSpeedToFOV] to [minFov, maxFov], then the
        /// change is limited to maxFOVChangePerFrame per frame; with the defaults 18.5 units/s maps
        /// to 30 + 11.5 * 60 / 23 = 60, but from a previous 30 it is capped to 31.
        /// </summary>
        void ChangeFOVAccordingSpeed()
        {
            float currentCamSpeed = ((thisGOTransform.position - prevCameraPosition).magnitude) / Time.deltaTime;

            float fovChange = (maxFov - minFov) / (maxSpeedToFOV - minSpeedToFOV);

            if (currentCamSpeed > maxSpeedToFOV)
                currentCamSpeed = maxSpeedToFOV;

            if (currentCamSpeed < minSpeedToFOV)
                currentCamSpeed = minSpeedToFOV;

            float newFov = minFov + (currentCamSpeed - minSpeedToFOV) * fovChange;

            if (newFov > maxFov)
                newFov = maxFov;
            
            if (newFov < minFov)
                newFov = minFov;

            if (Mathf.Abs(newFov - prevFOV) > maxFOVChangePerFrame)
            {
                if ((newFov - prevFOV) > 0)
                {
                    newFov = prevFOV + maxFOVChangePerFrame;
                }
                else
                {
                    newFov = prevFOV - maxFOVChangePerFrame;
                }
            }

            gameObject.camera.fieldOfView = newFov;
            // Stored after the move but before CheckBorders, so speed is measured between
            // unclamped follow positions and clamping does not count as motion.
            prevCameraPosition = thisGOTransform.position;
            prevFOV = newFov;
        }

        void MoveCameraToObject()
        {
            if (objectToFollow == null)
                return;

            Vector3 currentPos = objectToFollow.transform.position + cameraOffset;
            thisGOTransform.position = currentPos;
        }

        /// <summary>
        /// FOV uses the freshly moved position, and clamping last keeps the final position inside
        /// the borders.
        /// </summary>
        void LateUpdate()
        {
            MoveCameraToObject();
            ChangeFOVAccordingSpeed();
            CheckBorders();
        }
    }
}
