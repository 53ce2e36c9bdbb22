using System.Windows.Forms;
using System.Drawing;

namespace SpaceSim3D
{
    public struct TriangleMesh
    {
        public Vec3 V0;
        public Vec3 V1;
        public Vec3 V2;
        public Vec3 Normal;
        public Color BaseColor;
        public bool IsOcean;
    }
}
