/*
 * Points are built hidden, and the owning line's InitEdit later shows them according to its
 * editing state.
 */
using UnityEngine;
using Dranonor;
namespace QuameLor
{
    public class ArrowDataLinePoint : Dranonor.ArrowDataLinePoint
    {
        public ArrowDataLinePoint()
            : base()
        {

        }
        public override void Build()
        {
            base.Build();
            Show(false);
        }

    }
}
