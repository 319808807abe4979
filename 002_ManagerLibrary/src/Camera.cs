using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Managers
{
    /// <summary>
    /// Camera class used to view game from a certain position and angle
    /// </summary>
    public static class Camera
    {
        /// <summary>
        /// All state is static, so there is one camera per process. Every mutator below raises
        /// CameraMoved, even when the value does not change.
        /// </summary>
        private static Vector3 rotation;
        private static Vector3 position;

        /// <summary>
        /// Pitch limits in radians: -π/10 is about -18° and -π/4 is -45°. A negative X rotation
        /// tilts Forward downward, so these keep the view looking down. RotateDown caps pitch at
        /// maxUp and RotateUp floors it at maxDown.
        /// </summary>
        private static float maxUp = -(float)Math.PI / 10;
        private static float maxDown = -(float)Math.PI / 4;

        /// <summary>
        /// Gets view frustum of camera
        /// </summary>
        public static BoundingFrustum ViewFrustum
        {
            // A new frustum is built from ViewMatrix * ProjMatrix on every read, so read it once
            // when testing many objects in a frame.
            get { return new BoundingFrustum(ViewMatrix * ProjMatrix); }
        }

        /// <summary>
        /// Gets the rotation of the camera
        /// </summary>
        public static Vector3 Rotation
        {
            get { return rotation; }
        }

        /// <summary>
        /// Gets the position of the camera
        /// </summary>
        public static Vector3 Position
        {
            get { return position; }
        }

        /// <summary>
        /// Gets or sets X-Position
        /// </summary>
        public static float X
        {
            get { return position.X; }
            set { position.X = value; RaiseCameraMoved(); }
        }

        /// <summary>
        /// Gets or sets Y-Position
        /// </summary>
        public static float Y
        {
            get { return position.Y; }
            set { position.Y = value; RaiseCameraMoved(); }
        }

        /// <summary>
        /// Gets or sets Z-Position
        /// </summary>
        public static float Z
        {
            get { return position.Z; }
            set { position.Z = value; RaiseCameraMoved(); }
        }

        /// <summary>
        /// Gets or sets X-Rotation
        /// </summary>
        public static float XRot
        {
            get { return rotation.X; }
            set { rotation.X = value; RaiseCameraMoved(); }
        }

        /// <summary>
        /// Gets or sets Y-Rotation
        /// </summary>
        public static float YRot
        {
            get { return rotation.Y; }
            set { rotation.Y = value; RaiseCameraMoved(); }
        }

        /// <summary>
        /// Gets or sets Z-Rotation
        /// </summary>
        public static float ZRot
        {
            get { return rotation.Z; }
            set { rotation.Z = value; RaiseCameraMoved(); }
        }

        /// <summary>
        /// Gets view matrix of the camera based on position and rotation
        /// </summary>
        public static Matrix ViewMatrix
        {
            get
            {
                // Pitch is applied before yaw (X then Y in XNA's row-vector order), so yaw turns
                // about the world Y axis and never rolls the horizon. Up is rotated too, which
                // keeps CreateLookAt valid while pitched.
                Matrix RotMat = Matrix.CreateRotationX(Rotation.X) * Matrix.CreateRotationY(rotation.Y);
                Vector3 up = Vector3.Up;
                Vector3 lookAt = Vector3.Forward;

                lookAt  = Vector3.Transform(lookAt, RotMat);
                up = Vector3.Transform(up, RotMat);

                // lookAt is unit length, so target is one unit ahead; only its direction matters
                // to CreateLookAt.
                Vector3 target = position + lookAt;

                return Matrix.CreateLookAt(position, target, up);
                
            }
        }

        /// <summary>
        /// Gets rotation matrix of the camera based on rotation
        /// </summary>
        public static Matrix RotMatrix
        {
            get
            {
                return Matrix.CreateRotationX(Rotation.X) * Matrix.CreateRotationY(rotation.Y);
            }
        }

        /// <summary>
        /// Gets position matrix of the camera based on the position
        /// </summary>
        public static Matrix PosMatrix
        {
            get
            {
                Matrix trans = Matrix.Identity;
                trans.Translation = position;
                return trans;
            }
        }

        /// <summary>
        /// Gets projection matrix of the camera, set to Use at 45 degrees
        /// </summary>
        public static Matrix ProjMatrix
        {
            get
            {
                // The aspect ratio is read from the live viewport on every call, so a resized
                // viewport is picked up without rebuilding anything.
                float aspectRatio = ScreenManager.game.GraphicsDevice.Viewport.AspectRatio;

                // 45° vertical field of view. Near 0.1 and far 10000 set the depth range, and the
                // large ratio between them lowers depth precision far from the camera.
                return Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4,
                    aspectRatio, 0.1f, 10000f);
            }
        }

        /// <summary>
        /// Gets a ray casted from the position of the camera extending toward the
        /// position of the mouse
        /// </summary>
        public static Ray PointerRay
        {
            get
            {
                // Depth 0 unprojects onto the near plane and depth 1 onto the far plane. The world
                // matrix is identity, so the results are in world space.
                Vector3 mousePointPosition = new Vector3(Pointer.Position, 0);
                Vector3 farPoint = new Vector3(Pointer.Position, 1);

                Vector3 mousePoint3DPosition;
                Vector3 farPoint3DPosition;

                Vector3 direction;

                Viewport viewport = ScreenManager.graphManager.Viewport;

                mousePoint3DPosition = viewport.Unproject(mousePointPosition,
                    Camera.ProjMatrix, Camera.ViewMatrix, Matrix.Identity);

                farPoint3DPosition = viewport.Unproject(farPoint,
                    Camera.ProjMatrix, Camera.ViewMatrix, Matrix.Identity);

                // Not normalized: the length is roughly the near-to-far distance, about 10000.
                direction = farPoint3DPosition - mousePoint3DPosition;

                return new Ray(mousePoint3DPosition, direction);
            }
        }

        public delegate void MovedEventHandler();

        public static event MovedEventHandler CameraMoved;

        private static void RaiseCameraMoved()
        {
            // Null while nothing has subscribed.
            if (CameraMoved != null)
                CameraMoved();
        }

        /// <summary>
        /// Sets the position and rotation of camera to origin
        /// </summary>
        public static void Initialize()
        {
            // Unlike Reset, this does not raise CameraMoved, and it sets pitch to 0 rather than to
            // the midpoint of the limits.
            rotation = new Vector3(0, 0, 0);
            position = new Vector3(0, 0, 0);
        }

        public static void Reset()
        {
            position.X = 0;
            position.Y = 0;
            position.Z = 0;

            // Midpoint of the pitch limits: (-π/10 - π/4) / 2 = -7π/40, about -0.55 rad or -31.5°.
            rotation.X = (maxUp + maxDown) / 2;
            rotation.Y = 0;
            rotation.Z = 0;

            RaiseCameraMoved();
        }

        /// <summary>
        /// Rotates camera right
        /// </summary>
        /// <param name="angle">Amout to rotate</param>
        public static void RotateRight(float angle)
        {
            rotation.Y -= angle;

            // Wraps yaw back into [0, 2π). A loop rather than a single add, so a large angle still
            // lands in range.
            while (rotation.Y < 0)
                rotation.Y += 2 * (float)Math.PI;

            RaiseCameraMoved();
        }

        /// <summary>
        /// Rotates camera left
        /// </summary>
        /// <param name="angle">Amount to rotate</param>
        public static void RotateLeft(float angle)
        {
            rotation.Y += angle;

            // Keeps yaw at or below 2π; exactly 2π is left as is.
            while (rotation.Y > 2 * (float)Math.PI)
                rotation.Y -= 2 * (float)Math.PI;

            RaiseCameraMoved();
        }

        /// <summary>
        /// Rotates camera down
        /// </summary>
        /// <param name="angle">Amount to rotate</param>
        public static void RotateDown(float angle)
        {
            rotation.X += angle;

            // Only the upper limit is checked here; RotateUp applies the lower one.
            if (rotation.X > maxUp)
                rotation.X = maxUp;

            RaiseCameraMoved();
        }

        /// <summary>
        /// Rotates camera up
        /// </summary>
        /// <param name="angle">Amount to rotate</param>
        public static void RotateUp(float angle)
        {
            rotation.X -= angle;

            if (rotation.X < maxDown)
                rotation.X = maxDown;

            RaiseCameraMoved();
        }

        /// <summary>
        /// Changes the camera's position to the right
        /// </summary>
        /// <param name="distance">Amount the position will move</param>
        public static void MoveRight(float distance)
        {
            // Yaw and pitch are both used, but an X rotation leaves Right unchanged, so strafing
            // stays horizontal.
            Matrix rotMat = Matrix.CreateRotationX(Rotation.X) * Matrix.CreateRotationY(rotation.Y);
            Vector3 vect = Vector3.Right;
            Vector3 moveVect;
            moveVect = Vector3.Transform(vect, rotMat);
            position += (moveVect * distance);

            RaiseCameraMoved();
        }

        /// <summary>
        /// Changes the camera's position to the Left
        /// </summary>
        /// <param name="distance">Amount the position will move</param>
        public static void MoveLeft(float distance)
        {
            Matrix rotMat = Matrix.CreateRotationX(Rotation.X) * Matrix.CreateRotationY(rotation.Y);
            Vector3 vect = Vector3.Left;
            Vector3 moveVect;
            moveVect = Vector3.Transform(vect, rotMat);
            position += (moveVect * distance);

            RaiseCameraMoved();
        }

        /// <summary>
        /// Changes the camera's position in the forward direction
        /// </summary>
        /// <param name="distance">Amount the position will move</param>
        public static void MoveForward(float distance)
        {
            // Pitch is included, so moving forward also descends while looking down. At the Reset
            // pitch of about -0.55 rad, each unit forward lowers Y by about 0.52.
            Matrix rotMat = Matrix.CreateRotationX(Rotation.X) * Matrix.CreateRotationY(rotation.Y);
            Vector3 vect = Vector3.Forward;
            Vector3 moveVect;
            moveVect = Vector3.Transform(vect, rotMat);
            position += (moveVect * distance);

            RaiseCameraMoved();
        }

        /// <summary>
        /// Changes the camera's position in the backward direction
        /// </summary>
        /// <param name="distance">Amount the position will move</param>
        public static void MoveBack(float distance)
        {
            // Rotate the vector by the value specified in 'rotation'
            Matrix rotMat = Matrix.CreateRotationX(Rotation.X) * Matrix.CreateRotationY(rotation.Y);
            // Backward under the same rotation, so this rises by the same amount that MoveForward
            // drops.
            Vector3 vect = Vector3.Backward;
            Vector3 moveVect;
            moveVect = Vector3.Transform(vect, rotMat);
            position += (moveVect * distance);

            RaiseCameraMoved();
        }
    }
}
