/*
 * Defines an export command whose Execute and UnExecute perform no action.
 */
using LitJson;
using UnityEngine;
using Dranonor;

namespace GallaTo
{
    class CmdExportToMax :BaseCommand
    {
        
        public CmdExportToMax()
        {

        }

        public override void Execute()
        {

        }

        public override void UnExecute()
        {

        }
    }
}
