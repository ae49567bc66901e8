using Autodesk.Revit.DB;

namespace LantaNix.Hangers.Logic;

internal class FaceSelector
{
  /// <summary>
  /// Returns a cylindrical face from the element's solids, or null when none has one.
  /// </summary>
  public static Face SelectFaceFromElement(Element curveElement)
  {
    var options = new Options
    {
      ComputeReferences = true
    };

    var gGeom = curveElement.get_Geometry(options);

    Face face = null;

    foreach (GeometryObject geomObj in gGeom) //Select solid geometry
    {
      if (geomObj is Solid)
      {
        //Go through faces in solid geometry

        foreach (Face faceCylinder in (geomObj as Solid).Faces)
        {
          if (faceCylinder is CylindricalFace) //Check if one of faces is cylindrical
          {
            face = faceCylinder;
            // This ends only the face loop, so a later solid's cylindrical face replaces an
            // earlier one.
            break;
          }
        }
      }
    }

    return face;
  }
}
