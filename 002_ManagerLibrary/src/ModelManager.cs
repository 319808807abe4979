/*
 * Keeps 3D models loaded through the game's content manager in a name-keyed table and draws them
 * with the shared camera. Initialize must run first to create the table. LoadModel then registers
 * each model once, with an array sized to its bone count. DrawModel looks a model up by name,
 * refreshes that array with the bones' absolute transforms and renders each mesh the camera can
 * see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Managers
{
    public static class ModelManager
    {
        /// <summary>
        /// Pairs a model with its bone-transform buffer; because the array is a reference, the copy
        /// read back from the dictionary still fills the same buffer.
        /// </summary>
        private struct ModelData
        {
            public Model model;
            public Matrix[] matrices;
        }
        private static Dictionary<string, ModelData> Models;

        /// <summary>
        /// Initializes the model manager
        /// </summary>
        public static void Initialize()
        {
            Models = new Dictionary<string, ModelData>(50);
        }

        /// <summary>
        /// Loads 3D model from file
        /// </summary>
        /// <param name="ModelName">Name of model for drawing</param>
        /// <param name="ResPath">Path to model file</param>
        public static void LoadModel(string ModelName, string ResPath)
        {
            // A name already in use is ignored, so the first model loaded under it stays and this
            // path is never loaded.
            if (Models.ContainsKey(ModelName)) { return; }

            ModelData m = new ModelData();

            m.model = ScreenManager.game.Content.Load<Model>(ResPath);
            m.matrices = new Matrix[m.model.Bones.Count];
            Models.Add(ModelName, m);
        }
        /// <summary>
        /// Draws given model at given position
        /// </summary>
        /// <param name="ModelName">Name of model from loaded models</param>
        /// <param name="Position">position to draw model</param>
        public static void DrawModel(string ModelName, Vector3 Position)
        {
            if (!Models.ContainsKey(ModelName)) { return; }
            ModelData m = Models[ModelName];

            // Scale is applied before translation, so the model grows by 5 about its own origin
            // and then moves; a point at (1,0,0) with Position (10,0,0) lands at (15,0,0).
            Matrix WorldMatrix = Matrix.CreateScale(5.0f )* Matrix.CreateTranslation(Position);
            Matrix ViewMat = Camera.ViewMatrix;
            Matrix ProjMat = Camera.ProjMatrix;
            m.model.CopyAbsoluteBoneTransformsTo(m.matrices);
            foreach (ModelMesh mesh in m.model.Meshes)
            {
                BoundingSphere ModelSphere = mesh.BoundingSphere.Transform(m.matrices[mesh.ParentBone.Index] * WorldMatrix);
                // Meshes whose transformed bounding sphere lies wholly outside the view frustum
                // are skipped; partly visible ones are still drawn.
                if(Camera.ViewFrustum.Contains(ModelSphere) == ContainmentType.Disjoint) { continue; }
                // Each effect is cast to BasicEffect, so a mesh using another effect type throws
                // here.
                foreach (BasicEffect be in mesh.Effects)
                {
                    be.LightingEnabled = false;
                    be.World = m.matrices[mesh.ParentBone.Index] * WorldMatrix;
                    be.View = ViewMat;
                    be.Projection = ProjMat;
                }
                mesh.Draw();
            }
        }
    }
}
