/*
 * Holds the level's rectangular bounds in the XY plane and answers movement queries against them.
 * Awake reads the left and right limits from marker transforms' x and the top and bottom limits
 * from their y, keeping defaults for missing markers. It then derives a smaller camera rectangle
 * inset by the two offsets. CheckHit tests where a straight move would end and describes which
 * borders it crosses. The ClampPosition overloads and ClampCameraPosition pull a point back inside
 * the level or camera rectangle. The instance is found lazily by scene search and is not
 * registered in Awake.
 */
using System;
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class LevelBorders : MonoBehaviour
    {
        public Transform leftBorderObject = null;
        public Transform rightBorderObject = null;
        public Transform topBorderObject = null;
        public Transform bottomBorderObject = null;

        /// <summary>
        /// Fallback bounds used when a marker transform is not assigned.
        /// </summary>
        private float _levelBorderLeft   = -10.0f;
        private float _levelBorderRight  =  10.0f;
        private float _levelBorderTop    =  60.0f;
        private float _levelBorderBottom = 0.0f;

        /// <summary>
        /// Inset applied on each side to build the camera rectangle.
        /// </summary>
        public float cameraHorizontalOffset = 10.0f;
        public float cameraVerticalOffset = 10.0f;
        private float _cameraBorderLeft   = -10.0f;
        private float _cameraBorderRight  =  10.0f;
        private float _cameraBorderTop    =  60.0f;
        private float _cameraBorderBottom = 0.0f;

        private static LevelBorders _instance = null;

        public static LevelBorders instance
        {
            get
            {
                // Unity's overloaded null test is also true once the cached component is
                // destroyed, so a later access searches the scene again.
                if(_instance == null)
                {
                    LevelBorders[] borders = FindObjectsOfType(typeof(LevelBorders)) as LevelBorders[];
                    if(borders == null || borders.Length <= 0)
                    {
                        Debug.LogError("LevelBorders not found in scene");
                        return null;
                    }
                    if(borders.Length > 1)
                    {
                        // The first element of FindObjectsOfType's result is used.
                        Debug.LogWarning( String.Format("LevelBorders: more than one({0}) borders setup on scene - used first one({1})", borders.Length, borders[0].name ));
                    }
                    _instance = borders[0];
                }
                return _instance;
            }
        }

        private void Awake()
        {
            if(this.leftBorderObject != null)
                _levelBorderLeft   = this.leftBorderObject.position.x;
            if(this.rightBorderObject != null)
                _levelBorderRight  = this.rightBorderObject.position.x;
            if(this.topBorderObject != null)
                _levelBorderTop    = this.topBorderObject.position.y;
            if(this.bottomBorderObject != null)
                _levelBorderBottom = this.bottomBorderObject.position.y;

            // With the defaults and both offsets at 10, the camera x range becomes 0 to 0 and the
            // y range 10 to 50, so ClampCameraPosition pins x to 0.
            _cameraBorderLeft   = _levelBorderLeft   + cameraHorizontalOffset;
            _cameraBorderRight  = _levelBorderRight  - cameraHorizontalOffset;
            _cameraBorderTop    = _levelBorderTop    - cameraVerticalOffset;
            _cameraBorderBottom = _levelBorderBottom + cameraVerticalOffset;
        }

        public class HitInfo
        {
            /// <summary>
            /// Flags lets one result carry both a horizontal and a vertical border, for example
            /// Left | Bottom.
            /// </summary>
            [Flags]
            public enum HitBorders
            {
                None   = 0,
                Left   = 1,
                Right  = 2,
                Top    = 4,
                Bottom = 8
            }
            public bool         hit                = false;
            public Vector3      normal             = Vector3.zero;
            public Vector3      reflectedDirection = Vector3.zero;
            public HitBorders   hitBorders         = HitBorders.None;
            /// <summary>
            /// Per-axis distance from the start to the crossed border; positive when the start is
            /// inside, zero or negative when it is already on or past it. The z component is never
            /// set.
            /// </summary>
            public Vector3      toBordersDistances = Vector3.zero;
        }
        public bool CheckHit(Vector3 start, Vector3 dir, float distance, out HitInfo hitInfo)
        {
            hitInfo = new HitInfo();
            hitInfo.hit = false;
            hitInfo.normal.Set(0, 0, 0);
            // A zero distance or zero direction returns false with a fresh HitInfo whose hit is
            // false, so the out value is never null.
            if (distance == 0.0f || dir.sqrMagnitude <= 0.0f)
                return false;

            dir.Normalize();

            // Only the end point is tested, not the path; z is ignored throughout.
            Vector3 endPos = start + distance*dir;
            // Starts as the normalized direction; each crossed axis then has its component
            // negated.
            hitInfo.reflectedDirection = dir;

            // Example: start y 5, direction (0,-1), distance 10 and bottom 0 end at y -5, giving
            // Bottom, normal up, reflected (0,1) and a y distance of 5.
            if (endPos.x < _levelBorderLeft)
            {
                hitInfo.hit = true;
                hitInfo.normal = Vector3.right;
                hitInfo.reflectedDirection.x = -hitInfo.reflectedDirection.x;
                hitInfo.toBordersDistances.x = start.x - _levelBorderLeft;
                hitInfo.hitBorders |= HitInfo.HitBorders.Left;
            } else if (endPos.x > _levelBorderRight)
            {
                hitInfo.hit = true;
                hitInfo.normal = Vector3.left;
                hitInfo.reflectedDirection.x = -hitInfo.reflectedDirection.x;
                hitInfo.toBordersDistances.x = _levelBorderRight - start.x;
                hitInfo.hitBorders |= HitInfo.HitBorders.Right;
            }

            if (endPos.y < _levelBorderBottom)
            {
                hitInfo.hit = true;
                // When both axes are crossed, the y branch runs last and its normal replaces the x
                // one.
                hitInfo.normal = Vector3.up;
                hitInfo.reflectedDirection.y = -hitInfo.reflectedDirection.y;
                hitInfo.toBordersDistances.y = start.y - _levelBorderBottom;
                hitInfo.hitBorders |= HitInfo.HitBorders.Bottom;
            }
            else if (endPos.y > _levelBorderTop)
            {
                hitInfo.hit = true;
                hitInfo.normal = Vector3.down;
                hitInfo.reflectedDirection.y = -hitInfo.reflectedDirection.y;
                hitInfo.toBordersDistances.y = _levelBorderTop - start.y;
                hitInfo.hitBorders |= HitInfo.HitBorders.Top;
            }

            return hitInfo.hit;
        }

        public Vector3 ClampPosition( Vector3 pos )
        {
            // Clamps x and y independently and leaves z unchanged.
            pos.x = Mathf.Clamp(pos.x, _levelBorderLeft, _levelBorderRight);
            pos.y = Mathf.Clamp(pos.y, _levelBorderBottom, _levelBorderTop);
            return pos;
        }

        public Vector3 ClampPosition(Vector3 pos, float offset)
        {
            // Shrinks the rectangle by offset on every side before clamping.
            pos.x = Mathf.Clamp(pos.x, _levelBorderLeft + offset, _levelBorderRight-offset);
            pos.y = Mathf.Clamp(pos.y, _levelBorderBottom + offset, _levelBorderTop-offset);
            return pos;
        }

        public Vector3 ClampCameraPosition(Vector3 pos)
        {
            pos.x = Mathf.Clamp(pos.x, _cameraBorderLeft, _cameraBorderRight);
            pos.y = Mathf.Clamp(pos.y, _cameraBorderBottom, _cameraBorderTop);
            return pos;
        }
    }
}
