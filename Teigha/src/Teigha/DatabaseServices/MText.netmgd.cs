/*
 * Wraps a native OdDbMText as an Entity, passing its pointer and autoDelete flag to the base
 * class.
 */
using System;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
  [Wrapper("AcDbMText")]
  [System.ComponentModel.TypeDescriptionProvider(typeof(Teigha.ComponentModel.TypeDescriptionProvider<MText>))]
  public class MText : Entity
  {
    /// <summary>
    /// The cast is unchecked, so the stored handle must point to an OdDbMText.
    /// </summary>
    internal unsafe OdDbMText* GetImpObj() { return (OdDbMText*)UnmanagedObject.ToPointer(); }

    internal MText(IntPtr unmanagedObjPtr, bool autoDelete)
      : base(unmanagedObjPtr, autoDelete)
    {
    }
  }
}
