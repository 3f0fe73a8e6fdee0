/*
 * Unsafe helpers that connect native drawing-database objects with their managed wrappers for
 * grips, highlighting, colors, groups, hatches, host services, undo and layer states. A native
 * array field holds a pointer to element 0, and its reference-counted buffer header sits 16 bytes
 * before that. Header lookups therefore step back 16 bytes, and element lookups step forward by
 * index times the element size. Managed objects stay reachable from native memory through GCHandle
 * slots, used in the order Alloc, then Get or Set, then Free, and Free zeroes the slot.
 * Smart-pointer holders are filled either by zeroing them and querying a source object or by
 * writing a raw pointer, and raw blocks come from odrxAlloc and go back through odrxFree.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using Teigha.DatabaseServices;

internal partial class Module1
{
    /// <summary>
    /// The array field points at element 0, and the buffer header with its reference counter starts
    /// 16 bytes earlier. Stepping back 16 bytes hands ReleaseGripDataBuffer the whole block rather
    /// than an interior address.
    /// </summary>
    internal static unsafe void FreeElements(GripDataArray* array)
    {
        ReleaseGripDataBuffer((GripDataArray.Buffer*)(*(byte**)array - 16));
    }

    internal static unsafe GripDataHandle* GetElementAt(GripDataArray* array, uint index)
    {
        // AssertValidGripIndex runs before any memory is read, so the index is checked against the
        // array before an address is formed from it.
        AssertValidGripIndex(array, index);
        // This call comes before the data pointer is read on the next line. If it gives the array
        // a new buffer, the address returned points into that buffer and not into the one other
        // arrays may still share.
        CopyGripDataIfReferenced(array);
        // Each handle is 16 bytes, so index 3 lands 48 bytes past element 0. The address is
        // derived from the array's current data pointer, so it no longer points into the array
        // once the array moves to another buffer.
        return (GripDataHandle*)(*(byte**)array + index * 16ul);
    }

    internal static unsafe void CompactStorage(GripDataArray* array)
    {
        // The begin and end of the element range are passed to aegb together with the array, end
        // first and then begin.
        GripDataHandle* begin = GripDataBegin(array);
        aegb(array, GripDataEnd(array), begin);
    }

    internal static unsafe OdDbGripData* GetGripData(GripDataHandle* handle)
    {
        // The handle's first 8 bytes are the OdDbGripData pointer. ToGripData reads the same field
        // in the same way.
        return *(OdDbGripData**)handle;
    }

    internal static unsafe void ReleaseElementRefCounter(GripDataArray.Buffer* buffer)
    {
        // The buffer header begins with its reference counter, so the header address is passed on
        // unchanged as an OdRefCounter.
        ReleaseRefCounter((OdRefCounter*)buffer);
    }

    internal static unsafe GripDataArray.Buffer* GetBufferHeader(GripDataArray* array)
    {
        // Uses the same 16-byte step back as FreeElements, but only returns the header and
        // releases nothing.
        return (GripDataArray.Buffer*)(*(byte**)array - 16);
    }

    internal static unsafe GripDataHandle* GetBegin(GripDataArray* array)
    {
        return GripDataBegin(array);
    }

    internal static unsafe GripDataHandle* GetEnd(GripDataArray* array)
    {
        return GripDataEnd(array);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsShared(GripDataArray* array)
    {
        // A count of 1 means this array is the only owner, and 2 or more means the buffer is
        // shared. For example, a count of 2 gives true.
        return BufferRefCount((GripDataArray.Buffer*)(*(byte**)array - 16)) > 1;
    }

    internal static unsafe GripDataHandle* GetData(GripDataArray* array)
    {
        // Returns the stored element pointer with no copy step, unlike GetElementAt. While the
        // buffer is shared, writes through this pointer reach every array that shares it.
        return *(GripDataHandle**)array;
    }

    internal static unsafe OdDbGripData* ToGripData(GripDataHandle* handle)
    {
        return *(OdDbGripData**)handle;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDisabled()
    {
        return false;
    }

    internal static unsafe void ReleaseObject(GripDataHandle* pObject)
    {
        ReleaseGripDataHandle(pObject);
    }

    internal static unsafe void* Destroy(GripDataHandle* handle, uint flags)
    {
        // The handle's contents are released before the storage question is decided, so both paths
        // run ReleaseGripDataHandle exactly once.
        ReleaseGripDataHandle(handle);
        // Bit 0 of flags chooses whether the 16-byte handle storage is also freed. Flags 1 or 3
        // release and free it, while flags 0 or 2 only release it and leave the memory to the
        // caller.
        if ((flags & 1u) != 0u)
        {
            delete((void*)handle, 16ul);
        }
        // The same pointer is returned whether or not it was freed, so after a call with bit 0 set
        // it must not be dereferenced.
        return (void*)handle;
    }

    internal static unsafe OdResult GetGripPoints(MgGripOverrule* overrule, OdDbEntity* pSubject, Point3dArray* gripPoints)
    {
        // Each grip forwarder casts the overrule to OdDbGripOverrule and calls the base routine
        // with its own arguments, returning that routine's OdResult unchanged.
        return OverruleGetGripPoints((OdDbGripOverrule*)overrule, pSubject, gripPoints);
    }

    internal static unsafe OdResult GetGripPointsWithParams(MgGripOverrule* overrule, OdDbEntity* pSubject, GripDataArray* gripsData, double curViewUnitSize, int gripSize, OdGeVector3d* curViewDir, int bitFlags)
    {
        return OverruleGetGripPoints((OdDbGripOverrule*)overrule, pSubject, gripsData, curViewUnitSize, gripSize, curViewDir, bitFlags);
    }

    internal static unsafe OdResult MoveGripPointsAt(MgGripOverrule* overrule, OdDbEntity* pSubject, IndexArray* indices, OdGeVector3d* offset)
    {
        // The index-array form appends false to the base call. MoveGripPointsAtWithFlags passes
        // bitFlags and then false.
        return OverruleMoveGripPointsAt((OdDbGripOverrule*)overrule, pSubject, indices, offset, false);
    }

    internal static unsafe OdResult MoveGripPointsAtWithFlags(MgGripOverrule* overrule, OdDbEntity* pSubject, GripList* grips, OdGeVector3d* offset, int bitFlags)
    {
        return OverruleMoveGripPointsAt((OdDbGripOverrule*)overrule, pSubject, grips, offset, bitFlags, false);
    }

    internal static unsafe OdResult StretchGripPoints(MgGripOverrule* overrule, OdDbEntity* pSubject, Point3dArray* stretchPoints)
    {
        return OverruleStretchGripPoints((OdDbGripOverrule*)overrule, pSubject, stretchPoints);
    }

    internal static unsafe OdResult MoveGripPoint(MgGripOverrule* overrule, OdDbEntity* pSubject, IndexArray* indices, OdGeVector3d* offset)
    {
        return OverruleMoveGripPoint((OdDbGripOverrule*)overrule, pSubject, indices, offset);
    }

    internal static unsafe void SetGripStatus(MgGripOverrule* overrule, OdDbEntity* pSubject, OdDb.GripStat status)
    {
        OverruleSetGripStatus((OdDbGripOverrule*)overrule, pSubject, status);
    }

    internal static unsafe MgGripOverrule* GetMgGripOverrule(MgGripOverruleSlot* slot)
    {
        // The slot's first 8 bytes hold the MgGripOverrule pointer.
        return *(MgGripOverrule**)slot;
    }

    [SecuritySafeCritical]
    internal static unsafe GripOverrule GetGripOverrule(GripOverruleHandle* handle)
    {
        // The slot holds the IntPtr form of a GCHandle, and FromIntPtr turns it back. On a slot
        // zeroed by FreeGripOverruleHandle, FromIntPtr throws InvalidOperationException, so Alloc
        // must come first.
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        // A handle allocated with no target yields null here, and a target of another type makes
        // the cast throw InvalidCastException.
        return (GripOverrule)gcHandle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe GripOverruleHandle* SetGripOverrule(GripOverruleHandle* handle, GripOverrule target)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        // This replaces the object held by the existing handle instead of allocating a new one.
        // The slot value stays the same, and the previous target is no longer kept alive by this
        // handle.
        gcHandle.Target = target;
        return handle;
    }

    internal static unsafe int* GetIndexPointer(IndexArray* indices)
    {
        return *(int**)indices;
    }

    internal static unsafe MgGripOverruleSlot* SetMgGripOverrule(MgGripOverruleSlot* slot, MgGripOverrule* pObject, OdRxObjMod modifier)
    {
        *(MgGripOverrule**)slot = pObject;
        return slot;
    }

    internal static unsafe void FreeGripBuffer(void* p)
    {
        // Memory released here must have come from odrxAlloc, for example from AllocateGripBuffer.
        odrxFree(p);
    }

    internal static unsafe void* AllocateGripBuffer(ulong size)
    {
        return odrxAlloc(size);
    }

    internal static unsafe int* GetIndexBuffer(IndexArray* indices)
    {
        return *(int**)indices;
    }

    internal static unsafe void ClearIntRange(int* values, uint count)
    {
    }

    internal static unsafe void DestroyGripOverrule(GripOverruleSlot* overrule)
    {
        // Both the slot form and the MgGripOverrule form end in DestroyGripOverruleCore.
        DestroyGripOverruleCore((GripOverruleCore*)overrule);
    }

    internal static unsafe void DestroyMgGripOverrule(MgGripOverrule* overrule)
    {
        DestroyGripOverruleCore((GripOverruleCore*)overrule);
    }

    internal static unsafe void RemoveGripOverrule(OdDbGripOverrule* overrule)
    {
        // Unregisters the grip overrule through the generic OdRxOverrule removal.
        RemoveOverrule((OdRxOverrule*)overrule);
    }

    internal static unsafe void FreeGripRaw(void* p)
    {
        odrxFree(p);
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeGripOverruleHandle(GripOverruleHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        // Freeing the handle ends its hold on the target, so the object can be collected if
        // nothing else references it.
        gcHandle.Free();
        *(long*)handle = 0L;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe GripOverruleHandle* AllocGripOverruleHandle(GripOverruleHandle* handle)
    {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        return handle;
    }

    internal static unsafe OdDbGroundPlaneBackground* GetGroundPlaneBackground(GroundPlaneBackgroundPtr* holder)
    {
        return *(OdDbGroundPlaneBackground**)holder;
    }

    internal static unsafe GroundPlaneBackgroundPtr* AssignGroundPlaneBackground(GroundPlaneBackgroundPtr* holder, OdRxObjectPtr* pObject)
    {
        *(long*)holder = 0L;
        QueryGroundPlaneBackground(holder, *(OdRxObject**)pObject);
        return holder;
    }

    internal static unsafe OdDbGroup* GetGroup(GroupPtr* holder)
    {
        return *(OdDbGroup**)holder;
    }

    internal static unsafe GroupPtr* AssignGroup(GroupPtr* holder, OdRxObjectPtr* pObject)
    {
        *(long*)holder = 0L;
        // Uses the same zero-then-query order as AssignGroundPlaneBackground, here through
        // QueryGroup.
        QueryGroup(holder, *(OdRxObject**)pObject);
        return holder;
    }

    internal static unsafe ulong GetHandleValue(OdDbHandle* handle)
    {
        // An OdDbHandle's value is its first 64 bits, read as an unsigned integer.
        return *(ulong*)handle;
    }

    internal static unsafe OdDbHatch* GetHatch(HatchPtr* holder)
    {
        return *(OdDbHatch**)holder;
    }

    internal static unsafe HatchPtr* AssignHatch(HatchPtr* holder, OdRxObjectPtr* pObject)
    {
        *(long*)holder = 0L;
        // Uses the same zero-then-query order, here through QueryHatch.
        QueryHatch(holder, *(OdRxObject**)pObject);
        return holder;
    }

    internal static unsafe void ReleaseColorHandles(ColorHandleArray* array)
    {
        // Color handle arrays share the grip-array layout: the 16-byte header before element 0 is
        // the block that gets released.
        ReleaseColorHandleBuffer((ColorHandleArray.Buffer*)(*(byte**)array - 16));
    }

    internal static unsafe void ReleaseColors(ColorArray* array)
    {
        // Color arrays release their header block in the same way, through ReleaseColorBuffer.
        ReleaseColorBuffer((ColorArray.Buffer*)(*(byte**)array - 16));
    }

    internal static unsafe OdCmColor* GetColorAt(ColorArray* array, uint index)
    {
        AssertValidColorIndex(array, index);
        CopyColorsIfReferenced(array);
        // Colors are 32 bytes each, so index 2 is 64 bytes past element 0. As in GetElementAt, the
        // index check and the copy step both run before the address is formed.
        return (OdCmColor*)(*(byte**)array + index * 32ul);
    }

    internal static unsafe void ReleaseColorRefCounter(ColorArray.Buffer* buffer)
    {
        // The color buffer header starts with its reference counter, as the grip header does.
        ReleaseRefCounter((OdRefCounter*)buffer);
    }

    internal static unsafe void ReleaseColorHandleRefCounter(ColorHandleArray.Buffer* buffer)
    {
        ReleaseRefCounter((OdRefCounter*)buffer);
    }

    internal static unsafe ColorHandleArray.Buffer* GetColorHandleBufferHeader(ColorHandleArray* array)
    {
        return (ColorHandleArray.Buffer*)(*(byte**)array - 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsColorArrayShared(ColorArray* array)
    {
        // Returns true when two or more arrays reference this color buffer.
        return BufferRefCount((ColorArray.Buffer*)(*(byte**)array - 16)) > 1;
    }

    internal static unsafe ColorArray.Buffer* GetColorBufferHeader(ColorArray* array)
    {
        return (ColorArray.Buffer*)(*(byte**)array - 16);
    }

    internal static unsafe void ClearDoubles(double* values, uint count)
    {
    }

    internal static unsafe void ClearCurves(OdGeCurve2d** objects, uint numObjects)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsUnset()
    {
        return false;
    }

    internal static unsafe void ResetColor(OdCmColor* pObject)
    {
        // Calls the one-argument AssignColor overload, which receives no source color.
        AssignColor(pObject);
    }

    internal static unsafe void ClearCurveArray(OdGeCurve2d** pObject)
    {
    }

    internal static unsafe void SetColor(OdCmColor* pObject, OdCmColor* value)
    {
        // Copies value into pObject through the two-argument AssignColor overload.
        AssignColor(pObject, value);
    }

    internal static unsafe OdDbHelix* GetHelix(HelixPtr* holder)
    {
        return *(OdDbHelix**)holder;
    }

    internal static unsafe HelixPtr* AssignHelix(HelixPtr* holder, OdRxObjectPtr* pObject)
    {
        *(long*)holder = 0L;
        // Uses the same zero-then-query order, here through QueryHelix.
        QueryHelix(holder, *(OdRxObject**)pObject);
        return holder;
    }

    internal static unsafe void Highlight(MgHighlightOverrule* overrule, OdDbEntity* pSubject, [MarshalAs(UnmanagedType.U1)] bool bDoIt, OdDbFullSubentPath* pSubId, [MarshalAs(UnmanagedType.U1)] bool highlightAll)
    {
        // Casts the overrule to OdDbHighlightOverrule and forwards every argument to
        // OverruleHighlight unchanged.
        OverruleHighlight((OdDbHighlightOverrule*)overrule, pSubject, bDoIt, pSubId, highlightAll);
    }

    internal static unsafe MgHighlightOverrule* GetMgHighlightOverrule(MgHighlightOverruleHolder* holder)
    {
        // The holder's first 8 bytes are the MgHighlightOverrule pointer.
        return *(MgHighlightOverrule**)holder;
    }

    [SecuritySafeCritical]
    internal static unsafe HighlightOverrule GetHighlightOverrule(HighlightOverruleHandle* handle)
    {
        // Resolves the slot as the grip version does, so a zeroed slot throws and a missing target
        // yields null.
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (HighlightOverrule)gcHandle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe HighlightOverruleHandle* SetHighlightOverrule(HighlightOverruleHandle* handle, HighlightOverrule target)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        // Swaps the target in place, keeping the slot value the same.
        gcHandle.Target = target;
        return handle;
    }

    internal static unsafe MgHighlightOverruleHolder* SetMgHighlightOverrule(MgHighlightOverruleHolder* holder, MgHighlightOverrule* pObject, OdRxObjMod modifier)
    {
        *(MgHighlightOverrule**)holder = pObject;
        return holder;
    }

    internal static unsafe void FreeHighlightBuffer(void* p)
    {
        odrxFree(p);
    }

    internal static unsafe void* AllocateHighlightBuffer(ulong size)
    {
        // Blocks from this allocator go back through FreeHighlightBuffer or FreeHighlightRaw, both
        // of which call odrxFree.
        return odrxAlloc(size);
    }

    internal static unsafe void DestroyHighlightOverrule(HighlightOverruleSlot* overrule)
    {
        // The slot form and the MgHighlightOverrule form both end in DestroyHighlightOverruleCore.
        DestroyHighlightOverruleCore((HighlightOverruleCore*)overrule);
    }

    internal static unsafe void DestroyMgHighlightOverrule(MgHighlightOverrule* overrule)
    {
        DestroyHighlightOverruleCore((HighlightOverruleCore*)overrule);
    }

    internal static unsafe void RemoveHighlightOverrule(OdDbHighlightOverrule* overrule)
    {
        // Unregisters the highlight overrule through the generic OdRxOverrule removal.
        RemoveOverrule((OdRxOverrule*)overrule);
    }

    internal static unsafe void FreeHighlightRaw(void* p)
    {
        odrxFree(p);
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeHighlightHandle(HighlightOverruleHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        // After Free, the slot is zeroed below, so Get, Set or Free on it needs a fresh
        // AllocHighlightHandle first.
        gcHandle.Free();
        *(long*)handle = 0L;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe HighlightOverruleHandle* AllocHighlightHandle(HighlightOverruleHandle* handle)
    {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        return handle;
    }

    [SecuritySafeCritical]
    internal static unsafe WeakReference GetWeakReference(WeakReferenceHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        // Both this method and GetWeakTarget return the WeakReference object itself, not the
        // object it tracks. Callers read its Target to reach that object.
        return (WeakReference)gcHandle.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe WeakReference GetWeakTarget(WeakReferenceHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (WeakReference)gcHandle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe WeakReferenceHandle* SetWeakReference(WeakReferenceHandle* handle, WeakReference target)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        // Replaces the WeakReference held by the handle; the slot value does not change.
        gcHandle.Target = target;
        return handle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeWeakHandle(WeakReferenceHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        // Frees the handle and zeroes the slot, which ends this handle's hold on the
        // WeakReference.
        gcHandle.Free();
        *(long*)handle = 0L;
    }

    internal static unsafe WeakReferenceHandle* AllocWeakHandle(WeakReferenceHandle* handle, WeakReference target)
    {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return handle;
    }

    internal static unsafe OdMgHostApplicationServices* GetHostServicesPointer(HostServicesPointer* holder)
    {
        // Reads the native host services pointer from the holder's first field.
        return *(OdMgHostApplicationServices**)holder;
    }

    [SecuritySafeCritical]
    internal static unsafe HostApplicationServices GetHostServices(HostServicesHandle* handle)
    {
        // Both host services getters resolve the handle in the same way and cast its target to
        // HostApplicationServices.
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (HostApplicationServices)gcHandle.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe HostApplicationServices GetHostServicesTarget(HostServicesHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (HostApplicationServices)gcHandle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe HostServicesHandle* SetHostServices(HostServicesHandle* handle, HostApplicationServices target)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        // Swaps the managed host services object in place.
        gcHandle.Target = target;
        return handle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeHostServicesHandle(HostServicesHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        // Frees the handle and zeroes the slot, after which the host services object is no longer
        // kept alive by this handle.
        gcHandle.Free();
        *(long*)handle = 0L;
    }

    internal static unsafe HostServicesHandle* AllocHostServicesHandle(HostServicesHandle* handle, HostApplicationServices target)
    {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return handle;
    }

    internal static unsafe BaseObjectHolder* AssignBaseObject(BaseObjectHolder* holder, OdBaseObjectPtr* pObject)
    {
        *(long*)holder = 0L;
        QueryBaseObject(holder, *(OdRxObject**)pObject);
        return holder;
    }

    internal static unsafe HostServicesPointer* SetHostServicesPointer(HostServicesPointer* holder, OdMgHostApplicationServices* pObject, OdRxObjMod modifier)
    {
        *(OdMgHostApplicationServices**)holder = pObject;
        return holder;
    }

    internal static unsafe void FreeHostServicesRaw(void* p)
    {
        odrxFree(p);
    }

    internal static unsafe void* AllocateHostServicesRaw(ulong size)
    {
        // Blocks from this allocator are returned through FreeHostServicesRaw, which calls
        // odrxFree.
        return odrxAlloc(size);
    }

    internal static unsafe UndoControllerSlot* SetUndoController(UndoControllerSlot* slot, ExUndoController* pObject, OdRxObjMod modifier)
    {
        *(ExUndoController**)slot = pObject;
        return slot;
    }

    internal static unsafe void FreeUndoControllerRaw(void* p)
    {
        odrxFree(p);
    }

    internal static unsafe void* AllocateUndoControllerRaw(ulong size)
    {
        return odrxAlloc(size);
    }

    internal static unsafe void DestroyUndoController(UndoControllerHolder* holder)
    {
        // The holder address is passed to DestroyExUndoController as the controller itself.
        DestroyExUndoController((ExUndoController*)holder);
    }

    internal static unsafe void DestroyUndoList(std.SequenceContainer* container)
    {
        // The undo list's storage is freed through FreeSequenceBlock, below.
        FreeSequenceBlock((std.SequenceBase*)container);
    }

    internal static unsafe void ReleaseUndoController(OdDbUndoController* controller)
    {
        // The undo controller is released through the generic OdRxObject path.
        ReleaseRxObject((OdRxObject*)controller);
    }

    internal static unsafe void FreeUndoBuffer(void* p)
    {
        odrxFree(p);
    }

    internal static unsafe void FreeUndoRaw(void* p)
    {
        odrxFree(p);
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe HostServicesHandle* AllocEmptyHostServicesHandle(HostServicesHandle* handle)
    {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        return handle;
    }

    internal static unsafe void FreeSequenceBlock(std.SequenceBase* sequence)
    {
        // The sequence's first field points at a 24-byte block, the same size that
        // FreeSequenceNode and DeallocateSequenceNode delete. Only that one block is freed here.
        delete(*(void**)sequence, 24ul);
    }

    internal static unsafe void ClearSequence(std.SequenceWrapper* sequence)
    {
        // Clearing the nodes is delegated to ClearSequenceNodes.
        ClearSequenceNodes(sequence);
    }

    internal static unsafe std.SequenceNode** GetSequenceHead(std.SequenceBase* sequence)
    {
        // The head pointer is the sequence's first field, so the sequence address doubles as the
        // address of the head slot.
        return (std.SequenceNode**)sequence;
    }

    internal static unsafe void FreeSequenceNode(std.SequenceBase* sequence, std.SequenceNode* node)
    {
        delete((void*)node, 24ul);
    }

    internal static unsafe std.SequenceIterator* GetSequenceProxy(std.SequenceBase* sequence)
    {
        // This view and the three after it reinterpret the same address, either the sequence or
        // the node pair, as an iterator proxy or an allocator with no offset applied.
        return (std.SequenceIterator*)sequence;
    }

    internal static unsafe std.SequenceAllocator* GetSequenceAllocator(std.SequenceBase* sequence)
    {
        return (std.SequenceAllocator*)sequence;
    }

    internal static unsafe std.SequenceIterator* GetSequenceProxyFromPair(std.SequenceNodePair* pair)
    {
        return (std.SequenceIterator*)pair;
    }

    internal static unsafe std.SequenceAllocator* GetSequenceAllocatorFromPair(std.SequenceNodePair* pair)
    {
        return (std.SequenceAllocator*)pair;
    }

    internal static unsafe void DeallocateSequenceNode(std.SequenceAllocator* allocator, std.SequenceNode* node)
    {
        // Frees the node with its fixed 24-byte size; the allocator argument is not consulted.
        delete((void*)node, 24ul);
    }

    internal static unsafe SequenceValue* ForwardValue(SequenceValue* value)
    {
        // Returns its argument unchanged.
        return value;
    }

    internal static unsafe void DestroyValueSlot(std.SequenceAllocator* allocator, SequenceValue* value)
    {
        // Destroys the value through DestroySequenceValue with flags 0; the allocator plays no
        // part.
        DestroySequenceValue(value, 0u);
    }

    internal static unsafe SequenceValue.Buffer* GetValueBufferHeader(SequenceValue* value)
    {
        // Sequence values use the same array layout, with a 16-byte header before the first
        // element.
        return (SequenceValue.Buffer*)(*(byte**)value - 16);
    }

    internal static unsafe void ClearBytes(byte* values, uint count)
    {
    }

    internal static unsafe std.SequenceNode** ForwardNodePointer(std.SequenceNode** value)
    {
        // Returns the node pointer unchanged.
        return value;
    }

    internal static unsafe void ClearNodePointers(std.SequenceAllocator* allocator, std.SequenceNode** node)
    {
    }

    internal static unsafe OdDbIdMappingIter* GetIdMappingIterator(IdMappingIterPtr* holder)
    {
        // Reads the iterator pointer from the holder's first field.
        return *(OdDbIdMappingIter**)holder;
    }

    internal static unsafe OdDbIdMapping* GetIdMapping(IdMappingPtr* holder)
    {
        return *(OdDbIdMapping**)holder;
    }

    internal static unsafe IdMappingPtr* AssignIdMapping(IdMappingPtr* holder, OdRxObjectPtr* pObject)
    {
        *(long*)holder = 0L;
        // Uses the same zero-then-query order, here through QueryIdMapping.
        QueryIdMapping(holder, *(OdRxObject**)pObject);
        return holder;
    }

    internal static unsafe OdDbImageBackground* GetImageBackground(ImageBackgroundPtr* holder)
    {
        return *(OdDbImageBackground**)holder;
    }

    internal static unsafe ImageBackgroundPtr* AssignImageBackground(ImageBackgroundPtr* holder, OdRxObjectPtr* pObject)
    {
        *(long*)holder = 0L;
        // Uses the same zero-then-query order, here through QueryImageBackground.
        QueryImageBackground(holder, *(OdRxObject**)pObject);
        return holder;
    }

    internal static unsafe void LayerStateAboutToBeCreated(OdDbLayerStateManagerReactor* reactor, OdString* layerStateName, OdDbObjectId* layerStateId)
    {
    }

    internal static unsafe void LayerStateCreated(OdDbLayerStateManagerReactor* reactor, OdString* layerStateName, OdDbObjectId* layerStateId)
    {
    }

    internal static unsafe void LayerStateAboutToBeRestored(OdDbLayerStateManagerReactor* reactor, OdString* layerStateName, OdDbObjectId* layerStateId)
    {
    }

    internal static unsafe void LayerStateRestored(OdDbLayerStateManagerReactor* reactor, OdString* layerStateName, OdDbObjectId* layerStateId)
    {
    }

    internal static unsafe void LayerStateAboutToBeDeleted(OdDbLayerStateManagerReactor* reactor, OdString* layerStateName, OdDbObjectId* layerStateId)
    {
    }

    internal static unsafe void LayerStateDeleted(OdDbLayerStateManagerReactor* reactor, OdString* layerStateName, OdDbObjectId* layerStateId)
    {
    }

    internal static unsafe void LayerStateImported(OdDbLayerStateManagerReactor* reactor, OdString* layerStateName)
    {
    }

    internal static unsafe void LayerStateExported(OdDbLayerStateManagerReactor* reactor, OdString* layerStateName, OdDbObjectId* layerStateId)
    {
    }

    internal static unsafe void LayerStateAboutToBeRenamed(OdDbLayerStateManagerReactor* reactor, OdString* oldLayerStateName, OdString* newLayerStateName)
    {
    }

    internal static unsafe void LayerStateRenamed(OdDbLayerStateManagerReactor* reactor, OdString* oldLayerStateName, OdString* newLayerStateName)
    {
    }

    internal static unsafe void LayerStateRenameAborted(OdDbLayerStateManagerReactor* reactor, OdString* oldLayerStateName, OdString* newLayerStateName)
    {
    }

    internal static unsafe OdRxClass* GetLayerStateManagerClass()
    {
        // Both manager class getters return the same static layerStateManagerClass. The ClassOf
        // form does not inspect the manager it receives, so every manager reports that one class.
        return layerStateManagerClass;
    }

    internal static unsafe OdRxClass* GetLayerStateManagerClassOf(OdDbLayerStateManager* manager)
    {
        return layerStateManagerClass;
    }

    internal static unsafe OdRxObject* GetLayerStateManagerProtocol(OdDbLayerStateManager* manager, OdRxClass* protocolClass)
    {
        // Protocol lookup is delegated to QueryLayerStateManagerProtocol with the manager and the
        // requested class.
        return QueryLayerStateManagerProtocol(manager, protocolClass);
    }

    internal static unsafe OdRxClass* GetLayerStateManagerReactorClass()
    {
        // The reactor class getters follow the same pattern with layerStateManagerReactorClass.
        return layerStateManagerReactorClass;
    }

    internal static unsafe OdRxClass* GetLayerStateManagerReactorClassOf(OdDbLayerStateManagerReactor* reactor)
    {
        return layerStateManagerReactorClass;
    }

    internal static unsafe OdRxObject* GetLayerStateManagerReactorProtocol(OdDbLayerStateManagerReactor* reactor, OdRxClass* protocolClass)
    {
        // Reactor protocol lookup is delegated to QueryLayerStateReactorProtocol.
        return QueryLayerStateReactorProtocol(reactor, protocolClass);
    }

    internal static unsafe void ReleaseLayerStateReactor(LayerStateReactorBase* reactor)
    {
        // This release and the two after it all go through the generic ReleaseRxObject.
        ReleaseRxObject((OdRxObject*)reactor);
    }

    internal static unsafe void ReleaseSystemServices(ExSystemServices* services)
    {
        ReleaseRxObject((OdRxObject*)services);
    }

    internal static unsafe void ReleaseRxSystemServices(OdRxSystemServices* services)
    {
        ReleaseRxObject((OdRxObject*)services);
    }

    internal static unsafe void ExportLayerStateToFile(OdDbLayerStateManager* manager, OdString* sFilename, OdString* sName)
    {
    }

    internal static unsafe void ImportLayerStateFromDatabase(OdDbLayerStateManager* manager, OdString* pStateName, OdDbDatabase* pDb)
    {
    }

    internal static unsafe void GetLayerStates(OdDbLayerStateManager* manager, StringArray* lsArray, [MarshalAs(UnmanagedType.U1)] bool bIncludeHidden, [MarshalAs(UnmanagedType.U1)] bool bIncludeXref)
    {
    }

    internal static unsafe void RestoreLayerState(OdDbLayerStateManager* manager, OdString* sName, OdDbObjectId* restoredLSId)
    {
    }

    internal static unsafe void CreateLayerState(OdDbLayerStateManager* manager, StringArray* layerArray, OdString* sName, [MarshalAs(UnmanagedType.U1)] bool bInvert)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsLayerStateRestorable(OdDbLayerStateManager* manager, OdString* sName, OdDbObjectId* idVp)
    {
        return false;
    }

    internal static unsafe void SetLayerStateLayerIds(OdDbLayerStateManager* manager, OdString* sName, LayerIdArray* layerIds)
    {
    }

    internal static unsafe void SetLayerStateLayerNames(OdDbLayerStateManager* manager, OdString* sName, StringArray* layerNames)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasLayerState(OdDbLayerStateManager* manager, OdString* sName)
    {
        return false;
    }

    internal static unsafe LayerStateManagerReactorImpl* GetLayerStateReactorImpl(LayerStateReactorImplHolder* holder)
    {
        // Reads the reactor implementation pointer from the holder's first field.
        return *(LayerStateManagerReactorImpl**)holder;
    }

    [SecuritySafeCritical]
    internal static unsafe LayerStateDeletedEventHandler GetLayerStateDeletedHandler(LayerStateDeletedHandle* handle)
    {
        // Each pair of handler getters resolves the slot in the same way and casts the target to
        // its delegate type. A null target yields null.
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (LayerStateDeletedEventHandler)gcHandle.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe LayerStateDeletedEventHandler GetLayerStateDeletedHandlerTarget(LayerStateDeletedHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (LayerStateDeletedEventHandler)gcHandle.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe LayerStateRenameEventHandler GetLayerStateRenameHandler(LayerStateRenameHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (LayerStateRenameEventHandler)gcHandle.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe LayerStateRenameEventHandler GetLayerStateRenameHandlerTarget(LayerStateRenameHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (LayerStateRenameEventHandler)gcHandle.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe LayerStateEventHandler GetLayerStateHandler(LayerStateEventHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (LayerStateEventHandler)gcHandle.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe LayerStateEventHandler GetLayerStateHandlerTarget(LayerStateEventHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (LayerStateEventHandler)gcHandle.Target;
    }

    internal static unsafe void ClearLayerStateReactor(LayerStateReactorBase* reactor)
    {
    }

    internal static unsafe void ResetLayerStateReactor(LayerStateReactorBase* reactor)
    {
    }

    internal static unsafe LayerStateReactorPtr* GetLayerStateAt(std.LayerStateVector* vector, ulong position)
    {
        // Elements are 8-byte reactor pointers, so position 5 is 40 bytes past the first element.
        // No bounds check is made here, so position must be below the vector's size.
        return (LayerStateReactorPtr*)(*(byte**)vector + position * 8ul);
    }

    internal static unsafe std.LayerStateIterator* CopyLayerStateIterator(std.LayerStateVector* vector, std.LayerStateIterator* iterator)
    {
        *(long*)iterator = *(long*)vector;
        return iterator;
    }

    internal static unsafe void PushLayerState(std.LayerStateVector* vector, LayerStateReactorPtr* value)
    {
        // Appending is delegated to PushBackLayerState.
        PushBackLayerState(vector, value);
    }

    internal static unsafe OdDbLayerStateManager* GetLayerStateManager(LayerStateManagerPtr* holder)
    {
        // This getter and the three like it all read the same first field of the holder.
        return *(OdDbLayerStateManager**)holder;
    }

    internal static unsafe OdDbLayerStateManager* GetLayerStateManagerHandle(LayerStateManagerPtr* holder)
    {
        return *(OdDbLayerStateManager**)holder;
    }

    internal static unsafe OdDbLayerStateManager* GetLayerStateManagerPointer(LayerStateManagerPtr* holder)
    {
        return *(OdDbLayerStateManager**)holder;
    }

    internal static unsafe LayerStateManagerPtr* AssignLayerStateManager(LayerStateManagerPtr* holder, OdRxObjectPtr* pObject)
    {
        *(long*)holder = 0L;
        // Uses the same zero-then-query order, here through QueryLayerStateManager.
        QueryLayerStateManager(holder, *(OdRxObject**)pObject);
        return holder;
    }

    internal static unsafe LayerStateManagerPtr* SetLayerStateManager(LayerStateManagerPtr* holder, OdDbLayerStateManager* pObject, OdRxObjMod modifier)
    {
        *(OdDbLayerStateManager**)holder = pObject;
        return holder;
    }

    internal static unsafe OdDbLayerStateManagerReactor* GetLayerStateReactor(LayerStateReactorPtr* holder)
    {
        return *(OdDbLayerStateManagerReactor**)holder;
    }

    internal static unsafe OdDbLayerStateManagerReactor* GetLayerStateReactorHandle(LayerStateReactorPtr* holder)
    {
        return *(OdDbLayerStateManagerReactor**)holder;
    }

    internal static unsafe LayerStateReactorPtr* SetLayerStateReactor(LayerStateReactorPtr* holder, OdDbLayerStateManagerReactor* pObject, OdRxObjMod modifier)
    {
        *(OdDbLayerStateManagerReactor**)holder = pObject;
        return holder;
    }

    internal static unsafe DatabaseHolder* AssignDatabase(DatabaseHolder* holder, OdDbDatabase* pObject)
    {
        // Attaching is delegated to AttachDatabase, and the holder is returned so calls can be
        // chained.
        AttachDatabase(holder, pObject);
        return holder;
    }

    internal static unsafe LayerStateReactorImplHolder* SetLayerStateReactorImpl(LayerStateReactorImplHolder* holder, LayerStateManagerReactorImpl* pObject, OdRxObjMod modifier)
    {
        *(LayerStateManagerReactorImpl**)holder = pObject;
        return holder;
    }

    internal static unsafe void FreeLayerStateRaw(void* p)
    {
        // The layer-state raw, block and node allocators all use odrxAlloc, and their matching
        // free helpers all use odrxFree.
        odrxFree(p);
    }

    internal static unsafe void* AllocateLayerStateRaw(ulong size)
    {
        return odrxAlloc(size);
    }

    internal static unsafe void FreeLayerStateBlock(void* p)
    {
        odrxFree(p);
    }

    internal static unsafe void* AllocateLayerStateBlock(ulong size)
    {
        return odrxAlloc(size);
    }

    internal static unsafe void FreeLayerStateNode(void* p)
    {
        odrxFree(p);
    }

    internal static unsafe void* AllocateLayerStateNode(ulong size)
    {
        return odrxAlloc(size);
    }

    internal static unsafe std.LayerStateIterator* InitLayerStateIterator(std.LayerStateIterator* iterator, LayerStateReactorPtr* position, std._Container_base0* container)
    {
        *(LayerStateReactorPtr**)iterator = position;
        return iterator;
    }

    internal static unsafe LayerStateReactorPtr** GetLayerStateListHead(std.LayerStateList* list)
    {
        // The list's first field is its head pointer, so the list address is reinterpreted in
        // place. The same holds for the proxy and allocator views that follow.
        return (LayerStateReactorPtr**)list;
    }

    internal static unsafe LayerStateReactorPtr** GetLayerStateListHeadAlt(std.LayerStateList* list)
    {
        return (LayerStateReactorPtr**)list;
    }

    internal static unsafe std.LayerStateListProxy* GetLayerStateListProxy(std.LayerStateList* list)
    {
        return (std.LayerStateListProxy*)list;
    }

    internal static unsafe std.LayerStateAllocator* GetLayerStateListAllocator(std.LayerStateList* list)
    {
        return (std.LayerStateAllocator*)list;
    }

    internal static unsafe void ClearLayerStateRange(std.LayerStateVector* vector, LayerStateReactorPtr* first, LayerStateReactorPtr* last)
    {
    }

    internal static unsafe void EraseLayerStateRange(std.LayerStateVector* vector, LayerStateReactorPtr* first, LayerStateReactorPtr* last)
    {
        // Destroys the elements from first to last, using the vector's address as the allocator.
        // The vector's own stored pointers are not changed here.
        DestroyLayerStateRange(first, last, (std.LayerStateAllocator*)vector);
    }

    internal static unsafe OdDbLayerStateManager* GetLayerStateManagerValue(LayerStateManagerPtr* holder)
    {
        return *(OdDbLayerStateManager**)holder;
    }

    internal static unsafe void DestroyLayerStateReactorImpl(LayerStateReactorImplCore* reactor)
    {
        // The reactor core is destroyed as a LayerStateManagerReactorImpl through
        // DestroyManagerReactorImpl.
        DestroyManagerReactorImpl((LayerStateManagerReactorImpl*)reactor);
    }

    internal static unsafe void ReleaseLayerStateObject(LayerStateReactorObject* reactor)
    {
        // Both reactor release helpers go through the generic ReleaseRxObject.
        ReleaseRxObject((OdRxObject*)reactor);
    }

    internal static unsafe void ReleaseLayerStateReactorObject(OdDbLayerStateManagerReactor* reactor)
    {
        ReleaseRxObject((OdRxObject*)reactor);
    }

    internal static unsafe void DestroyLayerStateManager(LayerStateManagerCore* manager)
    {
        // The manager core is destroyed as an OdDbLayerStateManager through
        // DestroyLayerStateManagerCore.
        DestroyLayerStateManagerCore((OdDbLayerStateManager*)manager);
    }

    internal static unsafe void FreeLayerStateHandleRaw(void* p)
    {
        odrxFree(p);
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeLayerStateDeletedHandle(LayerStateDeletedHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        // Frees the delegate handle and then zeroes the slot, so a later lookup needs a fresh
        // Alloc.
        gcHandle.Free();
        *(long*)handle = 0L;
    }

    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe LayerStateDeletedHandle* AllocLayerStateDeletedHandle(LayerStateDeletedHandle* handle)
    {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        return handle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeLayerStateRenameHandle(LayerStateRenameHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        // Frees the rename handler handle and zeroes the slot, following the same order as the
        // other Free helpers.
        gcHandle.Free();
        *(long*)handle = 0L;
    }
}
