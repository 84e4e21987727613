/*
 * Tracks the blueprint's facing in quarter turns and converts offsets and connectivity masks to
 * it. Rotate steps the stored direction and the transform rotation together.
 * GetChildPosConsideringRotation uses the transform while GetConnectivityConsideringRotation uses
 * the stored direction, so both must change in the same call.
 */
using ProjectAutomata;
using UnityEngine;

namespace Blueprints
{
    public class BlueprintRotationCalculator : MonoBehaviour         
    {
        /// <summary>
        /// Starting facing; blueprint data at this direction needs no conversion.
        /// </summary>
        private readonly Direction _baseDirection = Direction.North;
        private Direction _direction;
        
        private void Awake()
        {
            Reset();
        }

        /// <summary>
        /// Puts the direction back to the base and moves the object to its parent's origin.
        /// </summary>
        public void Reset()
        {
            _direction = _baseDirection;
            transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Steps by at most one quarter turn either way and wraps the value into 0 to 3. Example: a
        /// stored 3 with input 5 is clamped to +1 and wraps to 0.
        /// </summary>
        public void Rotate(int rotationDirection)
        {
            if (rotationDirection > 1)
                rotationDirection = 1;
            if (rotationDirection < -1)
                rotationDirection = -1;
            
            var dir = (int)_direction + rotationDirection;
            if (dir < 0)
                dir = 3;
            if (dir > 3)
                dir = 0;
            _direction = (Direction)(byte) dir;
            
            transform.rotation = Tile.GetRotation((byte)_direction);
        }

        /// <summary>
        /// Adding and subtracting the world position cancels out, so the result is this object's
        /// world position plus the offset turned by its rotation. TransformDirection ignores scale.
        /// </summary>
        public Vector3 GetChildPosConsideringRotation(Vector3 childDefaultLocalPos)
        {
            var overallPos = transform.position;

            var posInLocalSpace = childDefaultLocalPos + overallPos - overallPos;

            var posInGlobalSpaceOfTheChild = transform.TransformDirection(posInLocalSpace);
            var newGlobalPosOfTheChild = overallPos + posInGlobalSpaceOfTheChild;
            return newGlobalPosOfTheChild;
        }

        /// <summary>
        /// Applies one turn step per quarter turn from base to current facing, counting forward
        /// only with wrap. Example: a facing two steps past base gives two passes, moving cardinal
        /// value 1 to 3.
        /// </summary>
        public byte GetConnectivityConsideringRotation(byte connectivity)
        {
            if (_direction == _baseDirection)
                return connectivity;
            
            var directionsFromConnectivity = ListPool<Direction>.Get();
            Tile.GetDirsFromConnectivity(connectivity, directionsFromConnectivity);
            
            for (var rotationProgress = (int)_baseDirection; rotationProgress != (int)_direction;)
            {
                for (var i = 0; i < directionsFromConnectivity.Count; i++)
                {
                    var dirAsByte = (int)directionsFromConnectivity[i];
                    
                    // Diagonal values over 3 turn by one step to the next diagonal, as values 0 to
                    // 3 do, where 3 wraps to 0.
                    if (dirAsByte > 3)
                    {
                        switch ((Direction)(byte)dirAsByte)
                        {
                            case Direction.SouthWest:
                                dirAsByte = (int) Direction.SouthEast;
                                break;
                            case Direction.SouthEast:
                                dirAsByte = (int) Direction.NorthEast;
                                break;
                            case Direction.NorthEast:
                                dirAsByte = (int) Direction.NorthWest;
                                break;
                            case Direction.NorthWest:
                                dirAsByte = (int) Direction.SouthWest;
                                break;
                        }
                        
                        directionsFromConnectivity[i] = (Direction)(byte) dirAsByte;
                        continue;
                    }
                    
                    dirAsByte++;

                    if (dirAsByte > 3)
                        dirAsByte = 0;

                    directionsFromConnectivity[i] = (Direction)(byte) dirAsByte;
                }

                rotationProgress++;
                if (rotationProgress > 3)
                    rotationProgress = 0;
            }

            // Converts the turned directions back into a mask and returns the pooled list.
            connectivity = Tile.GetConnectivityFromDirs(directionsFromConnectivity);                
            ListPool<Direction>.Return(directionsFromConnectivity);
           
            return connectivity;
        }
    }
}
