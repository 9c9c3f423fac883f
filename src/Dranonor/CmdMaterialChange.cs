/*
 * Swaps materials on object renderers as an undoable command, holding both the new and the old
 * material hashes. Mode 0 covers every material slot of a list of objects, and mode 1 covers a
 * single slot of one renderer. Execute applies the new hashes and UnExecute the old ones through
 * the same helpers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

using Random = UnityEngine.Random;

namespace Dranonor
{	
    public class CmdMaterialChange : BaseCommand
    {
        public static string CmdName = "MaterialChange";

        private string id;
        private int rendIdx;
        private int matIdx;

        private List<string> ids = new List<string>();

        private string newHash;
        private string oldHash;
        private List<string> newHashs = new List<string>();
        private List<string> oldHashs = new List<string>();

        /// <summary>
        /// The lists constructor sets 0 and the single-slot constructor sets 1; Execute and
        /// UnExecute branch on it.
        /// </summary>
        private int mode = -1;

        public CmdMaterialChange(List<BaseObject> objs, List<string> newHash, List<string> oldHash)
        {
            mode = 0;
            ids.Clear();
            for(int i = 0; i < objs.Count; i++)
            {
                ids.Add(objs[i].ID);
            }

            // The caller's lists are stored, not copied, so later changes to them change what
            // Execute and UnExecute apply.
            this.newHashs = newHash;
            this.oldHashs = oldHash;
        }

        public CmdMaterialChange(string id, int rendIdx, int matIdx, string newHash, string oldHash)
        {
            mode = 1;
            this.id = id;
            this.rendIdx = rendIdx;
            this.matIdx = matIdx;
            this.newHash = newHash;
            this.oldHash = oldHash;
        }
        
        public override void Execute()
        {
            if(mode == 0)
            {
                ChangeMaterial(ids, newHashs);
            }
            else if(mode == 1)
            {
                ChangeMaterial(id, rendIdx, matIdx, newHash);
            }
        }

        public override void UnExecute()
        {
            if(mode == 0)
            {
                ChangeMaterial(ids, oldHashs);
            }
            else if(mode == 1)
            {
                ChangeMaterial(id, rendIdx, matIdx, oldHash);
            }
        }

        /// <summary>
        /// Walks objects, renderers and material slots in order and takes one hash per slot from a
        /// single running index, so hash must hold at least as many entries as all slots together.
        /// For two objects with one renderer of two materials each, the first object uses hashes 0
        /// and 1 and the second uses 2 and 3.
        /// </summary>
        private void ChangeMaterial(List<string> ids, List<string> hash)
        {
            int matIdx = 0;
            for(int i = 0; i < ids.Count; i++)
            {
                BaseObject bo = ObjectManager.Instance.FindObject(ids[i]);
                
                for(int j = 0; j < bo.cachedRenderers.Length; j++)
                {
                    RendererWrapper rendWrapper = bo.cachedRenderers[j];
                    for(int k = 0; k < rendWrapper.mats.Count; k++)
  					{
                        MaterialWrapper mat = MatManager.Instance.FindMaterial(hash[matIdx++]);                      
                        rendWrapper.SetMaterialWrapper(k, mat);
					}
                }
            }
        }

        private void ChangeMaterial(string id, int rendIdx, int matIdx, string hash)
        {
            BaseObject bo = ObjectManager.Instance.FindObject(id);
            MaterialWrapper mat = MatManager.Instance.FindMaterial(hash);
            // rendIdx picks the cached renderer and matIdx the slot on it.
            bo.cachedRenderers[rendIdx].SetMaterialWrapper(matIdx, mat);
        }

    }
}
