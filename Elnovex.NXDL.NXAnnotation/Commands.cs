/*
 * Records annotation edits as command sets for undo and redo, and changes the stacking order of
 * selected annotation objects inside their layers. An edit starts with StartModify.
 * RegisterObjBeforeModify and RegisterObjAfterModify then snapshot each object, and EndModify
 * pushes the result or CancelModify discards it. Inserts and z-order moves build and push their
 * own command set in a single call. Each command set holds three parallel lists (layer index,
 * cloned object, owning layer) with the newest entry at position 0. The undo stack also keeps its
 * newest command at index 0, is capped by MaxUndoStack, and every push empties the redo stack.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;

using Elnovex.NXDL.NXAnnotation.NAnnotation;
using eCommand = Elnovex.NXDL.NXAnnotation.eCommandType;


namespace Elnovex.NXDL.NXAnnotation
{       

    /// <summary>
    /// Wraps a List&lt;T&gt; so code outside the assembly can count, index and search it, while
    /// adding, inserting, removing and index assignment stay internal; the move methods receive the
    /// selection as an NList.
    /// </summary>
    public class NList<T>
    {
        internal List<T> InnerList { get => _innerList; }


        public int Count { get => _innerList.Count; }

        /// <summary>
        /// Both accessors check the range themselves and throw IndexOutOfRangeException, so index
        /// -1 or Count fails the same way on read and write; the setter is internal, so public code
        /// can only read.
        /// </summary>
        public T this[int index] {
            get {
                if (index < 0 || index >= _innerList.Count)
                {
                    throw (new IndexOutOfRangeException());
                }

                return _innerList[index];
            }
            internal set {
                if (index < 0 || index >= _innerList.Count)
                {
                    throw (new IndexOutOfRangeException());
                }

                _innerList[index] = value;
            }
        }

        internal void Add(T item)
        {
            _innerList.Add(item);
        }

        internal void Insert(int index, T item)
        {
            _innerList.Insert(index, item);
        }

        internal void Clear()
        {
            _innerList.Clear();
        }

        internal bool Remove(T item)
        {
            return _innerList.Remove(item);
        }

        internal int RemoveAll(Predicate<T> match)
        {
            return _innerList.RemoveAll(match);
        }

        internal void RemoveAt(int index)
        {
            _innerList.RemoveAt(index);
        }

        public bool Exists(Predicate<T> match)
        {
            return _innerList.Exists(match);
        }

        public T Find(Predicate<T> match)
        {
            return _innerList.Find(match);
        }

        /// <summary>
        /// The returned list is a new List built by List.FindAll, so adding to or removing from it
        /// leaves the wrapper unchanged.
        /// </summary>
        public List<T> FindAll(Predicate<T> match)
        {
            return _innerList.FindAll(match);
        }

        public int FindIndex(Predicate<T> match)
        {
            return _innerList.FindIndex(match);
        }

        public int FindIndex(int startIndex, Predicate<T> match)
        {
            return _innerList.FindIndex(startIndex, match);
        }

        public int FindIndex(int startIndex, int count, Predicate<T> match)
        {
            return _innerList.FindIndex(startIndex, count, match);
        }

        private List<T> _innerList = new List<T>();

    }

    /// <summary>
    /// One undoable step: Command holds an eCommandType value as int, and position k of ArIndex,
    /// ArObj and ArLayer together describe one entry (index in the layer, clone of the object, that
    /// layer). NumOfObject is raised by RegisterObjAfterModify, the insert and the move methods but
    /// not by RegisterObjBeforeModify, so it need not equal ArObj.Count; EndModify reads it to
    /// decide whether to push.
    /// </summary>
    internal class NCommandSet
    {
        public int Command;
        public int NumOfObject;
        public List<int> ArIndex = new List<int>();
        public List<NanObj> ArObj = new List<NanObj>();
        public List<NanLayer> ArLayer = new List<NanLayer>();
    }

    public class NCommandManager
    {
        /// <summary>
        /// The set under construction between StartModify and EndModify or CancelModify; it is null
        /// outside that span, so the register methods and CancelModify need StartModify to have run
        /// first.
        /// </summary>
        internal NCommandSet CommandSet;

        //Undo Redo Stack
        internal int MaxUndoStack
        {
            get
            {
                return _maxUndoStack;
            }

            // Values below 1 are raised to 1, so 0 or -5 both give a cap of 1; without a set call
            // the cap is 20.
            set
            {
                if(value < 1)
                {
                    _maxUndoStack = 1;
                }
                else
                {
                    _maxUndoStack = value;
                }
            }
        }
       
        internal List<NCommandSet> RedoStack = new List<NCommandSet>();
        /// <summary>
        /// Newest command at index 0 and oldest at Count - 1; PushUndoStack inserts at the front
        /// and DeleteFirstCommand trims from the back.
        /// </summary>
        internal List<NCommandSet> UndoStack = new List<NCommandSet> ();

        internal List<NanObj> ClipboardObj = new List<NanObj>();

        private int _maxUndoStack = 20;

        /// <summary>
        /// Used by the move methods to take objects out of the drawing, put them back and refresh
        /// it, so it must be assigned before any move call.
        /// </summary>
        internal NDrawing CanvasDrawing;

        internal NCommandManager()
    {
        }

        internal NCommandSet GetCurCommandSet()
        {
            return this.CommandSet;
        }

        /// <summary>
        /// Registrations are inserted at the front, so dropping position 0 removes the most recent
        /// one; NumOfObject is left unchanged, and false means nothing was registered.
        /// </summary>
        internal bool UnRegisterObjBeforeModify()
        {
            if (CommandSet.ArObj.Count == 0)
                return false;

            CommandSet.ArIndex.RemoveAt(0);
            CommandSet.ArObj.RemoveAt(0);
            CommandSet.ArLayer.RemoveAt(0);

            return true;
        }

        /// <summary>
        /// Snapshots the object's layer index and a clone at position 0 of the open set before an
        /// edit. It does not raise NumOfObject, so a set holding only before-entries is dropped by
        /// EndModify.
        /// </summary>
        internal bool RegisterObjBeforeModify(NanObj obj)
        {
            if (obj == null)
                return false;

            // A figure text that is a measure text or explain-line text is swapped for its
            // ParentObj, so the owning object is the one recorded.
            if (NAnnotation.Nan.IsMeasureText(obj) || NAnnotation.Nan.IsExplainLineText(obj))
            {
                if (obj.Type == eAnnType.FigureText)
                {
                    obj = ((NanFigureText)obj).ParentObj;
                }
            }

            //Parent Layer 객체가 없을 경우 예외처리 임시 처리
            NanLayer curLayer = obj.ParentLayer;
            if (curLayer == null)
                return false;

            // The index is read from the live layer at registration time so the entry remembers
            // where the object sat.
            int i = curLayer.FindIndex(t => t == obj);
            CommandSet.ArIndex.Insert(0, i);
            CommandSet.ArObj.Insert(0, CloneObject((NanObj)obj));
            CommandSet.ArLayer.Insert(0, curLayer);

            return true;
        }

        /// <summary>
        /// Records the state after an edit the same way and raises NumOfObject; a before call and
        /// an after call on one object leave the after-entry at position 0, the before-entry at 1,
        /// and NumOfObject at 1.
        /// </summary>
        internal bool RegisterObjAfterModify(NanObj obj)
        {
            if (obj == null)
                return false;

            if (NAnnotation.Nan.IsMeasureText(obj) || NAnnotation.Nan.IsExplainLineText(obj))
            {
                if (obj.Type == eAnnType.FigureText)
                {
                    obj = ((NanFigureText)obj).ParentObj;
                }
            }

            //Parent Layer 객체가 없을 경우 예외처리 임시 처리
            NanLayer curLayer = obj.ParentLayer;
            if (curLayer == null)
                return false;

            int i = curLayer.FindIndex(t => t == obj);
            CommandSet.ArIndex.Insert(0, i);
            CommandSet.ArObj.Insert(0, CloneObject((NanObj)obj));
            CommandSet.ArLayer.Insert(0, curLayer);
            CommandSet.NumOfObject++;

            return true;
        }

        /// <summary>
        /// Opens a property-change command; any set still open is replaced without disposing its
        /// clones.
        /// </summary>
        internal void StartModify()
        {
            CommandSet = new NCommandSet
            {
                Command = (int)(eCommand.eCmdChangeProperty),
                NumOfObject = 0
            };
        }

        /// <summary>
        /// Pushes only when at least one after-entry was registered, otherwise the set is dropped
        /// without disposing its clones; either way CommandSet ends null, so the next edit needs a
        /// new StartModify.
        /// </summary>
        internal void EndModify()
        {
            if (CommandSet.NumOfObject == 0)
            {
                CommandSet = null;
                return;
            }

            PushUndoStack(CommandSet);
            CommandSet = null;
        }

        /// <summary>
        /// Appends obj to the layer, recomputes the layer's range and pushes a one-entry insert
        /// command. The recorded index is Count - 1 after the add, e.g. 4 for a layer that grows to
        /// five objects. The returned set is already on the undo stack.
        /// </summary>
        internal NCommandSet PushCommandSetInsert(NanLayer curLayer, NanObj obj)
        {
            NCommandSet tmpSpace = new NCommandSet
            {
                Command = (int)(eCommand.eCmdInsert)
            };

            curLayer.AddTail(obj);
            curLayer.CalcRange();

            tmpSpace.NumOfObject = 1;
            tmpSpace.ArIndex.Insert(0, (curLayer.Count - 1));
            tmpSpace.ArObj.Insert(0, CloneObject(obj));
            tmpSpace.ArLayer.Insert(0, curLayer);

            PushUndoStack(tmpSpace);

            return tmpSpace;
        }

        /// <summary>
        /// Disposes every clone held in the open set, clears the three lists and leaves CommandSet
        /// null; live objects stay as they are because the set holds only clones.
        /// </summary>
        internal void CancelModify()
        {
            NanObj tmpObj;
            for (int i = 0; i < CommandSet.ArObj.Count; i++)
            {
                tmpObj = CommandSet.ArObj[i];
                if (tmpObj != null)
                    tmpObj.Dispose();
                tmpObj = null;
            }
           
            CommandSet.ArObj.Clear();
            CommandSet.ArIndex.Clear();
            CommandSet.ArLayer.Clear();
            CommandSet = null;
        }

        /// <summary>
        /// Index 0 is the most recent command; an index at or past Count returns null instead of
        /// throwing.
        /// </summary>
        internal NCommandSet GetUndoCommandAt(int nIdx)
        {
            if (UndoStack.Count > nIdx)
            {
                return UndoStack[nIdx];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same lookup as GetUndoCommandAt, applied to the redo stack.
        /// </summary>
        internal NCommandSet GetRedoCommandAt(int nIdx)
        {
            if (RedoStack.Count > nIdx)
            {
                return RedoStack[nIdx];
            }
            else
            {
                return null;
            }
        }

        internal void ClearClipboard()
        {
            if (ClipboardObj.Count < 1)
                return;

            ClipboardObj.Clear();             
        }

        internal void ClearUndoStack()
        {         
            //Command Set 는 캔버스가 변경 될 때 마다 달라지기 때문에 삭제

            UndoStack.Clear();
        }

        /// <summary>
        /// Resets undo history, redo history and the clipboard together.
        /// </summary>
        internal void ClearUndoRedoStack()
        {
            ClearUndoStack();
            ClearRedoStack();
            ClearClipboard();
        }

        /// <summary>
        /// With the default cap of 20, pushing onto a stack of 20 first removes the oldest command
        /// at index 19, then inserts the new one at 0, so 20 remain. The redo stack is emptied on
        /// every push.
        /// </summary>
        internal void PushUndoStack(NCommandSet commandSet)
        {
            if (UndoStack.Count >= MaxUndoStack)
            {
                DeleteFirstCommand();
            }

            UndoStack.Insert(0, commandSet);
            ClearRedoStack();
        }

        /// <summary>
        /// Removes the oldest command, which sits at Count - 1 because new commands go to index 0,
        /// and disposes the clones it holds; an empty stack is left as is.
        /// </summary>
        internal void DeleteFirstCommand()
        {
            int nTop = UndoStack.Count - 1;

            if (nTop < 0)
                return;

            NCommandSet tmpCommand = UndoStack[nTop];

            if (tmpCommand != null)
            {
                for (int i=0; i < tmpCommand.ArObj.Count; i++)
                {
                    NanObj tmpObj = tmpCommand.ArObj[i];
                    if (tmpObj != null)
                        tmpObj.Dispose();
                }

                tmpCommand.ArObj.Clear();
                tmpCommand.ArIndex.Clear();
                tmpCommand.ArLayer.Clear();
            }

            UndoStack.RemoveAt(nTop);
        }

        /// <summary>
        /// Removes the newest command at index 0 without disposing its clones; the stack must hold
        /// at least one command or the indexer throws.
        /// </summary>
        internal void DeleteLastCommand()
        {
            NCommandSet tmpCommand = UndoStack[0];
            UndoStack.RemoveAt(0);
        }

        internal void ClearRedoStack()
        {
            RedoStack.Clear();
        }

        //object
        internal NanObj CloneObject(NanObj obj)
        {
            return (NanObj)obj.Clone();
        }

        /// <summary>
        /// Moves each selected object to the end of its layer, walking the selection first to last.
        /// Each object adds two entries to one eCmdMove set, old index and clone followed by new
        /// index and clone, so NumOfObject grows by 2 per object.
        /// </summary>
        internal void MoveToFrontmost(NList<NanObj> selectedObj)
        {
            NCommandSet tmpSpace = new NCommandSet
            {
                Command = (int)(eCommand.eCmdMove),
                NumOfObject = 0
            };

            NanObj tmpObj = null;
            NanLayer curLayer = null;
            int idx;

            for (int i = 0; i < selectedObj.Count; i++)
            {
                tmpObj = selectedObj[i];
                // Only measure-text figure texts are swapped for their parent here; an
                // explain-line text is moved itself.
                if (NAnnotation.Nan.IsMeasureText(tmpObj) && tmpObj.Type == eAnnType.FigureText)
                {
                    tmpObj = ((NanFigureText)tmpObj).ParentObj;
                }

                curLayer = tmpObj.ParentLayer;
                if (curLayer == null)
                    return;

                idx = curLayer.FindIndex(t => t == tmpObj);
                tmpSpace.ArIndex.Insert(0, idx);
                tmpSpace.ArObj.Insert(0, CloneObject(tmpObj));
                tmpSpace.ArLayer.Insert(0, curLayer);
                tmpSpace.NumOfObject++;

                // The object leaves both the layer and the drawing before being re-added, and its
                // selection controller is rebuilt so the handles follow the new order.
                curLayer.RemoveObj(idx);
                CanvasDrawing.DeleteChild(tmpObj);
                curLayer.AddTail(tmpObj);
                CanvasDrawing.AddChild(tmpObj);
                ((NSelectedObj)selectedObj).ClearController(tmpObj);
                ((NSelectedObj)selectedObj).CreateController(tmpObj);

                // Read again after the move so the after-entry stores the real new position.
                idx = curLayer.FindIndex(t => t == tmpObj);

                tmpSpace.ArIndex.Insert(0, idx);
                tmpSpace.ArObj.Insert(0, CloneObject(tmpObj));
                tmpSpace.ArLayer.Insert(0, curLayer);
                tmpSpace.NumOfObject++;
            }

            PushUndoStack(tmpSpace);
            tmpSpace = null;
        }

        /// <summary>
        /// Raises each selected object by one position, walking the selection last to first. The
        /// loop stops at the first object already on top (index Count - 1). Entries gathered up to
        /// that point are pushed if there are any, and the objects not yet reached stay in place.
        /// </summary>
        internal void MoveToFront(NList<NanObj> selectedObj)
        {
            NCommandSet tmpSpace = new NCommandSet
            {
                Command = (int)(eCommand.eCmdMove),
                NumOfObject = 0
            };

            NanObj tmpObj = null;
            NanLayer curLayer = null;
            int idx = 0;

            for (int i = (selectedObj.Count - 1); i >= 0; i--)
            {
                tmpObj = selectedObj[i];
                if (NAnnotation.Nan.IsMeasureText(tmpObj) && tmpObj.Type == eAnnType.FigureText)
                {
                    tmpObj = ((NanFigureText)tmpObj).ParentObj;
                }

                curLayer = tmpObj.ParentLayer;
                if (curLayer == null)
                    return;

                idx = curLayer.FindIndex(t => t == tmpObj);

                //맨 상위 입니다.
                if (idx == (curLayer.Count - 1))
                {
                    if (tmpSpace.NumOfObject > 0)
                    {
                        CanvasDrawing.Update();
                        PushUndoStack(tmpSpace);
                    }
                    tmpSpace = null;
                    return;
                }
                tmpSpace.ArIndex.Insert(0, idx);
                tmpSpace.ArObj.Insert(0, CloneObject(tmpObj));
                tmpSpace.ArLayer.Insert(0, curLayer);
                tmpSpace.NumOfObject++;

                curLayer.RemoveObj(idx);
                CanvasDrawing.DeleteChild(tmpObj);
                // Removal shrinks the layer by one, so inserting at idx + 1 lands one step higher:
                // in a five-object layer, an object at 2 ends at 3.
                curLayer.InsertObj(idx + 1, tmpObj);
                ((NSelectedObj)selectedObj).ClearController(tmpObj);
                ((NSelectedObj)selectedObj).CreateController(tmpObj);

                idx = curLayer.FindIndex(t => t == tmpObj);
                tmpSpace.ArIndex.Insert(0, idx);
                tmpSpace.ArObj.Insert(0, CloneObject(tmpObj));
                tmpSpace.ArLayer.Insert(0, curLayer);
                tmpSpace.NumOfObject++;
            }
            CanvasDrawing.Update();
            PushUndoStack(tmpSpace);
            tmpSpace = null;
        }

        /// <summary>
        /// Moves each selected object to the head of its layer, walking the selection last to
        /// first, with no stop condition; like MoveToFrontmost it records an old and a new entry
        /// for every object.
        /// </summary>
        internal void MoveToRearmost(NList<NanObj> selectedObj)
        {
            NCommandSet tmpSpace = new NCommandSet
            {
                Command = (int)(eCommand.eCmdMove),
                NumOfObject = 0
            };

            NanObj tmpObj = null;
            NanLayer curLayer = null;
            int idx = 0;

            for (int i = (selectedObj.Count - 1); i >= 0; i--)
            {
                tmpObj = selectedObj[i];
                if (NAnnotation.Nan.IsMeasureText(tmpObj) && tmpObj.Type == eAnnType.FigureText)
                {
                    tmpObj = ((NanFigureText)tmpObj).ParentObj;
                }

                curLayer = tmpObj.ParentLayer;
                if (curLayer == null)
                    return;

                idx = curLayer.FindIndex(t => t == tmpObj);
                tmpSpace.ArIndex.Insert(0, idx);
                tmpSpace.ArObj.Insert(0, CloneObject(tmpObj));
                tmpSpace.ArLayer.Insert(0, curLayer);
                tmpSpace.NumOfObject++;

                curLayer.RemoveObj(idx);
                CanvasDrawing.DeleteChild(tmpObj);
                curLayer.AddHead(tmpObj);
                ((NSelectedObj)selectedObj).ClearController(tmpObj);
                ((NSelectedObj)selectedObj).CreateController(tmpObj);
                
                idx = curLayer.FindIndex(t => t == tmpObj);
                tmpSpace.ArIndex.Insert(0, idx);
                tmpSpace.ArObj.Insert(0, CloneObject(tmpObj));
                tmpSpace.ArLayer.Insert(0, curLayer);
                tmpSpace.NumOfObject++;
            }
            CanvasDrawing.Update();
            PushUndoStack(tmpSpace);
            tmpSpace = null;
        }

        /// <summary>
        /// Lowers each selected object by one position, walking the selection first to last; the
        /// loop stops at the first object already at index 0 and pushes only if something was
        /// recorded.
        /// </summary>
        internal void MoveToRear(NList<NanObj> selectedObj)
        {
            NCommandSet tmpSpace = new NCommandSet
            {
                Command = (int)(eCommand.eCmdMove),
                NumOfObject = 0
            };

            NanObj tmpObj = null;
            NanLayer curLayer = null;
            int idx = 0;

            for (int i = 0; i < selectedObj.Count; i++)
            {
                tmpObj = selectedObj[i];
                if (NAnnotation.Nan.IsMeasureText(tmpObj) && tmpObj.Type == eAnnType.FigureText)
                {
                    tmpObj = ((NanFigureText)tmpObj).ParentObj;
                }

                curLayer = tmpObj.ParentLayer;
                if (curLayer == null)
                    return;

                idx = curLayer.FindIndex(t => t == tmpObj);

                //맨 하위 입니다.
                if (idx == 0)
                {
                    if (tmpSpace.NumOfObject > 0)
                    {
                        CanvasDrawing.Update();
                        PushUndoStack(tmpSpace);
                    }
                    tmpSpace = null;
                    return;
                }

                tmpSpace.ArIndex.Insert(0, idx);
                tmpSpace.ArObj.Insert(0, CloneObject(tmpObj));
                tmpSpace.ArLayer.Insert(0, curLayer);
                tmpSpace.NumOfObject++;

                curLayer.RemoveObj(idx);
                CanvasDrawing.DeleteChild(tmpObj);
                // After removal, inserting at idx - 1 swaps the object with its lower neighbour:
                // an object at 3 lands at 2 and the former occupant of 2 moves to 3.
                curLayer.InsertObj(idx - 1, tmpObj);
                ((NSelectedObj)selectedObj).ClearController(tmpObj);
                ((NSelectedObj)selectedObj).CreateController(tmpObj);
                idx = curLayer.FindIndex(t => t == tmpObj);

                tmpSpace.ArIndex.Insert(0, idx);
                tmpSpace.ArObj.Insert(0, CloneObject(tmpObj));
                tmpSpace.ArLayer.Insert(0, curLayer);
                tmpSpace.NumOfObject++;
            }
            CanvasDrawing.Update();
            PushUndoStack(tmpSpace);
            tmpSpace = null;
        }  

        /// <summary>
        /// Empties a group depth first: nested groups are emptied by recursion before this group's
        /// own RemoveAll, so every level is cleared; no undo entry is recorded.
        /// </summary>
        internal void DeleteGroup(NanGroup obj)
        {
            NanObj tmp;

            for (int i = 0; i < obj.GetNumOfObjs(); i++)
            {
                tmp = obj.GetObjAt(i);
                if (tmp.Type == eAnnType.Group)
                {
                    DeleteGroup((NanGroup)tmp);
                }
            }

            obj.RemoveAll();
        }
    }
}
