using System;
using GTA;

namespace JalraNix.IVVaultMenu.Core
{
    // World point to screen, built from the camera's position, direction and field of view. A camera
    // looking straight up or down takes the world X axis as its right; the projection divides by
    // depth along the forward axis.
    internal struct ScreenProjection
    {
        private const float NearPlane = 0.1f;
        private const float MinHorizontal = 0.0001f;

        private float _posX, _posY, _posZ;
        private float _dirX, _dirY, _dirZ;
        private float _rightX, _rightY;
        private float _upX, _upY, _upZ;
        private float _tanHalf;
        private float _aspect;
        private float _width, _height;

        public static ScreenProjection From(float posX, float posY, float posZ, float dirX, float dirY, float dirZ,
            float fovDegrees, float width, float height)
        {
            // A zero direction is left unnormalised. The right axis then falls back to X, and
            // every depth is 0, so TryProject always refuses.
            float dl = (float)Math.Sqrt(dirX * dirX + dirY * dirY + dirZ * dirZ);
            if (dl > 0f) { dirX /= dl; dirY /= dl; dirZ /= dl; }

            // The camera's horizontal right: rotate dir a quarter turn about Z.
            float rightX = dirY, rightY = -dirX;
            float hl = (float)Math.Sqrt(rightX * rightX + rightY * rightY);
            if (hl < MinHorizontal) { rightX = 1f; rightY = 0f; }
            else { rightX /= hl; rightY /= hl; }

            return new ScreenProjection
            {
                _posX = posX, _posY = posY, _posZ = posZ,
                _dirX = dirX, _dirY = dirY, _dirZ = dirZ,
                _rightX = rightX,
                _rightY = rightY,
                // up = right x dir.
                _upX = rightY * dirZ, _upY = -rightX * dirZ, _upZ = rightX * dirY - rightY * dirX,
                _tanHalf = (float)Math.Tan(fovDegrees * Math.PI / 360.0),
                _aspect = height > 0f ? width / height : 1f,
                _width = width, _height = height
            };
        }

        public bool TryProject(float x, float y, float z, out float screenX, out float screenY)
        {
            float dx = x - _posX, dy = y - _posY, dz = z - _posZ;
            float depth = dx * _dirX + dy * _dirY + dz * _dirZ;
            // Points behind the camera or within 0.1 of it are refused, which also keeps the
            // divisions below away from zero. A field of view of 0 or less refuses everything.
            if (depth < NearPlane || _tanHalf <= 0f) { screenX = screenY = 0f; return false; }

            float right = dx * _rightX + dy * _rightY;
            float up = dx * _upX + dy * _upY + dz * _upZ;
            // With a 1920×1080 screen and a 90° field of view, a point on the axis maps to x 960.
            // A point with right = depth × aspect maps to x 1920. Points past the edges still
            // return true, with coordinates outside the screen.
            float nx = right / (depth * _tanHalf * _aspect);
            float ny = up / (depth * _tanHalf);

            // Screen space: x grows to the right, y grows down.
            screenX = (1f + nx) * 0.5f * _width;
            screenY = (1f - ny) * 0.5f * _height;
            return true;
        }
    }
}
