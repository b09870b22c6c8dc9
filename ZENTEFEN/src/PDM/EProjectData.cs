using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using ZENTEFEN.Tools;

namespace ZENTEFEN.PDM
{
  /// <summary>
  /// Holds the projectData for the application.
  /// 
  /// </summary>
  public class EProjectData
  {
    static EProjectData theEProjectData = null;
    List<IEUndoContext> undoList;
    int currentUndoPos;
    IEUndoContext currentUndoContext;
    EList<EModuleDefinition> moduleList;
    UndoRedoErrorHandler undoRedoErrorHandler;
    public EModuleDefinition lastAddedModule;

    public void SetUndoRedoErrorHandler(UndoRedoErrorHandler handler)
    {
      this.undoRedoErrorHandler = handler;
    }
    /// <summary>
    /// Erzeugt den Speicher für alle benötigten Daten. Dies sind Lister über die
    /// Module <see cref="moduleList"/>.
    /// </summary>
    public EProjectData()
    {
      theEProjectData = this;
      undoList = new List<IEUndoContext>();
      moduleList = new EList<EModuleDefinition>("moduleDefinitionList");
      ClearUndoBuffer();
    }
    /// <summary>
    /// Erzeugt ein Objekt ohne Daten.
    /// </summary>
    public EProjectData(bool nothing)
    { }

    /// <summary>
    /// Liefert den Zeiger auf die projektspezifishen Daten, die in diese KLasse abgelegt sind.
    /// </summary>
    /// <returns>
    /// Den Zeiger auf die verwalteten Daten
    /// </returns>
    public static EProjectData GetEProjectData()
    {
      if (theEProjectData == null) EError.Error(Err.SEVERE, "theEProjectData is null");
      return theEProjectData;
    }

    public EObject GetCurrentObjectFromContext(EUndoContext undoContext)
    {
      switch (undoContext.action)
      {
        case EUndoAction.IS_DELETED:
        case EUndoAction.IS_INSERTED:
          return undoContext.obj;
        case EUndoAction.IS_UPDATED:
          if (undoContext.objReference != null)
          {
            return undoContext.objReference;
          }
          else
          {
            return undoContext.container.GetByContainerIndex(undoContext.oldIndex);
          }
        case EUndoAction.IS_MOVED:
          return undoContext.container.GetByContainerIndex(undoContext.newIndex);
      }
      return null;
    }
    private void PerformUndoRedo(EUndoContext undoContext)
    {
      try
      {
        switch (undoContext.action)
        {
          case EUndoAction.IS_DELETED:
            if (undoContext.oldIndex == null)
            {
              EError.Error(Err.BUG, "undoContext.oldIndex == null");
            }
            else
            {
              undoContext.container.InsertByContainerIndex(undoContext.oldIndex, undoContext.obj);
            }
            break;
          case EUndoAction.IS_INSERTED:
            if (undoContext.newIndex == null)
            {
              EError.Error(Err.BUG, "undoContext.newIndex == null");
            }
            else
            {
              undoContext.obj = undoContext.container.GetByContainerIndex(undoContext.newIndex);
              undoContext.container.RemoveByContainerIndex(undoContext.newIndex);
            }
            break;
          case EUndoAction.IS_UPDATED:
            if (undoContext.objReference == null && undoContext.oldIndex == null)
            {
              EError.Error(Err.BUG, "undoContext.oldIndex == null");
            }
            else
            {
              EObject t = undoContext.objReference != null ? undoContext.objReference : undoContext.container.GetByContainerIndex(undoContext.oldIndex);
              t.RestoreUndoData(undoContext.obj);
            }
            break;
          case EUndoAction.IS_MOVED:
            if (undoContext.oldIndex == null || undoContext.newIndex == null)
            {
              EError.Error(Err.BUG, "undoContext.oldIndex == null || undoContext.newIndex == null");
            }
            else
            {
              EObject t = undoContext.container.GetByContainerIndex(undoContext.newIndex);
              undoContext.container.RemoveByContainerIndex(undoContext.newIndex);
              undoContext.container.InsertByContainerIndex(undoContext.oldIndex, t);
            }
            break;
          default:
            EError.Error(Err.SEVERE, "unknown action:" + undoContext.action.ToString());
            break;
        }
      }
      catch (Exception ex)
      {
        if (undoRedoErrorHandler != null)
        {
          string errorMessage = String.Concat(ex.Message, "PerformUndoRedo: ", ex.Message, "- Stacktrace:\n", ex.StackTrace);
          undoRedoErrorHandler(errorMessage);
        }
        else
        {
          throw;
        }
      }
    }
    /// <summary>
    /// Führt den letzten "Undo" Schritt aus. Dabei wird der
    /// mit dem letzten <see cref="AddToUndoAfter()"/> gespeicherte
    /// Zustand wieder hergestellt.
    /// </summary>
    public void Undo()
    {
      if (currentUndoPos < 0 || !(currentUndoPos < undoList.Count)) EError.Error(Err.SEVERE, "currentUndoPos:" + currentUndoPos.ToString() + ", undoList.Count:" + undoList.Count.ToString());
      IEUndoContext iuc = (IEUndoContext)(undoList[currentUndoPos]);

      if (iuc is EUndoContext)
      {
        ProcessUndo(this.undoList, this.currentUndoPos);
      }
      else if (iuc is EUndoContextGroup)
      {
        EUndoContextGroup grp = iuc as EUndoContextGroup;
        for (int n = grp.list.Count - 1; n >= 0; n--)
        {
          ProcessUndo(grp.list, n);
        }
      }
      else if (iuc is IEUndoContextCustom)
      {
        (iuc as IEUndoContextCustom).UndoRedo(true);
      }
      currentUndoPos--;
    }

    private void ProcessUndo(List<IEUndoContext> eucList, int currPos)
    {
      EUndoContext uc = eucList[currPos] as EUndoContext;
      EUndoContext ucTmp = (EUndoContext)uc.Copy();
      switch (uc.action)
      {
        case EUndoAction.IS_DELETED:
          ucTmp.action = EUndoAction.IS_INSERTED;
          ucTmp.newIndex = ucTmp.oldIndex;
          ucTmp.oldIndex = null;
          PerformUndoRedo(uc);
          break;
        case EUndoAction.IS_INSERTED:
          ucTmp.action = EUndoAction.IS_DELETED;
          ucTmp.oldIndex = ucTmp.newIndex;
          ucTmp.newIndex = null;
          PerformUndoRedo(uc);
          ucTmp.obj = uc.obj;
          break;
        case EUndoAction.IS_UPDATED:
          EObject t = uc.objReference != null ? uc.objReference : uc.container.GetByContainerIndex(uc.oldIndex);
          ucTmp.obj = t.SaveUndoData();
          PerformUndoRedo(uc);
          break;
        case EUndoAction.IS_MOVED:
          ucTmp.newIndex = uc.oldIndex;
          ucTmp.oldIndex = uc.newIndex;
          PerformUndoRedo(uc);
          break;
        default:
          EError.Error(Err.SEVERE, "unknown action:" + uc.action.ToString());
          break;
      }
      eucList[currPos] = ucTmp;
      currPos--;
    }
    /// <summary>
    /// Stellt den letzten Zuastand wieder her, der mit <see cref="AddToUndoBefore"/>/<see cref="AddToUndoBefore"/>
    /// gespeichert wurde und vom Anwender wieder herselltben wurde, also mit <see cref="Undo()"/>.
    /// </summary>
    public void Redo()
    {
      if (currentUndoPos < -1 || !(currentUndoPos < undoList.Count - 1)) EError.Error(Err.SEVERE, "currentUndoPos:" + currentUndoPos.ToString() + ", undoList.Count:" + undoList.Count.ToString());

      IEUndoContext iuc = (IEUndoContext)undoList[currentUndoPos + 1];

      if (iuc is EUndoContext)
      {
        ProcessRedo(undoList, currentUndoPos);
      }
      else if (iuc is EUndoContextGroup)
      {
        EUndoContextGroup grp = iuc as EUndoContextGroup;
        for (int n = -1; n < grp.list.Count - 1; n++)
        {
          ProcessRedo(grp.list, n);
        }
      }
      else if (iuc is IEUndoContextCustom)
      {
        (iuc as IEUndoContextCustom).UndoRedo(false);
      }
      currentUndoPos++;
    }

    private void ProcessRedo(List<IEUndoContext> eucList, int currPos)
    {
      EUndoContext uc = eucList[currPos + 1] as EUndoContext;
      EUndoContext ucTmp = (EUndoContext)uc.Copy();
      switch (uc.action)
      {
        case EUndoAction.IS_DELETED:
          ucTmp.action = EUndoAction.IS_INSERTED;
          ucTmp.newIndex = ucTmp.oldIndex;
          ucTmp.oldIndex = null;
          PerformUndoRedo(uc);
          break;
        case EUndoAction.IS_INSERTED:
          ucTmp.action = EUndoAction.IS_DELETED;
          ucTmp.oldIndex = ucTmp.newIndex;
          ucTmp.newIndex = null;
          PerformUndoRedo(uc);
          ucTmp.obj = uc.obj;
          break;
        case EUndoAction.IS_UPDATED:
          EObject t = ucTmp.objReference != null ? ucTmp.objReference : ucTmp.container.GetByContainerIndex(ucTmp.oldIndex);
          ucTmp.obj = t.SaveUndoData();
          PerformUndoRedo(uc);
          break;
        case EUndoAction.IS_MOVED:
          ucTmp.newIndex = uc.oldIndex;
          ucTmp.oldIndex = uc.newIndex;
          PerformUndoRedo(uc);
          break;
        default:
          EError.Error(Err.SEVERE, "unknown action:" + uc.action.ToString());
          break;
      }
      currPos++;
      eucList[currPos] = ucTmp;
    }
    /// <summary>
    /// Liefert den Stack der UndoBufferElemente vom aktuellen Stand aus
    /// nach hinten gerechnet.
    /// </summary>
    /// <param name="index">Der gewünschte Stackplatz</param>
    /// <returns>Die AddToUndo Daten bzw <c>null</c>, wenn diese nicht vorhanden sind</returns>
    public IEUndoContext GetUndoRedoBufferEntry(int index)
    {
      int p = currentUndoPos - index;
      if (p < 0 || !(p < undoList.Count)) return null;

      return (IEUndoContext)undoList[p];
    }
    /// <summary>
    /// Liefert den UndoRedo Text.
    /// </summary>
    /// <param name="index">Der Index des Undopuffers</param>
    /// <returns>Zum Undo gehörender Text, NUll, falls der Text nicht vorhanden ist</returns>
    public string GetUndoRedoBufferText(int index)
    {
      int p = currentUndoPos - index;
      if (p < 0 || !(p < undoList.Count)) return null;
      IEUndoContext iuc = undoList[p];
      string str = "";
      if (iuc is EUndoContext)
      {
        EUndoContext uc = iuc as EUndoContext;
        switch (uc.action)
        {
          case EUndoAction.IS_DELETED:
            str = ELoc.Get("EProjectData.DeleteText", "Löschen");
            break;
          case EUndoAction.IS_INSERTED:
            str = ELoc.Get("EProjectData.InsertText", "Einfügen");
            break;
          case EUndoAction.IS_UPDATED:
            str = ELoc.Get("EProjectData.UpdateText", "Ändern");
            break;
          case EUndoAction.IS_MOVED:
            break;
        }
        str += ": " + uc.obj.name;
      }
      else if (iuc is EUndoContextGroup)
      {
        str = "Undo group";
      }
      return str;
    }
    /// <summary>
    /// Prüft, ob ein Zustand mit <see cref="Redo"/> wieder hergestellt werden kann.
    /// </summary>
    /// <returns>
    /// <c>true</c>, wenn ein Zustand wieder hergestellt werden kann, sonst <c>false</c>
    /// </returns>
    public bool RedoExists()
    {
      return CountExistingRedos() > 0;
    }
    /// <summary>
    /// Prüft, ob ein Zustand mit <see cref="Undo"/> wieder hergestellt werden kann.
    /// </summary>
    /// <returns>
    /// <c>true</c>, wenn ein Zustand wieder hergestellt werden kann, sonst <c>false</c>
    /// </returns>
    public bool UndoExists()
    {
      return CountExistingUndos() > 0;
    }
    public int CountExistingUndos()
    {
      return currentUndoPos + 1;
    }
    public int CountExistingRedos()
    {
      return undoList.Count - currentUndoPos - 1;
    }
    /// <summary>
    /// Speichert im Undobuffer die Parameter des aktuellen Zustands ab. Diese können
    /// dann später wieder im Falle von Statusänderungen wieder hergestellt werden. 
    /// Achtung: Wenn ein Zustand mit <see cref="Undo"/> wieder hergestellt wird, dann 
    /// werden die Informationen im Undobuffer gelöscht..
    /// </summary>
    /// <param name="obj">Das Objekt, welches abzuspeichern ist</param>
    public void AddToUndoBefore(EUndoAction action, IEContainer container, EObject obj)
    {
      AddToUndoBefore(action, container, obj, null);
    }
    /// <summary>
    /// Speichert im Undobuffer die Parameter des aktuellen Zustands ab. Diese können
    /// dann später wieder im Falle von Statusänderungen wieder hergestellt werden. 
    /// Achtung: Wenn ein Zustand mit <see cref="Undo"/> wieder hergestellt wird, dann 
    /// werden die Informationen im Undobuffer gelöscht..
    /// </summary>
    /// <param name="obj">Das Objekt, welches abzuspeichern ist</param>
    /// <param name="tag">Ein Benutzerdefiniertes Tag zum Merken</param>
    public void AddToUndoBefore(EUndoAction action, IEContainer container, EObject obj, object tag)
    {
      EUndoContext undoContext = new EUndoContext(action, container, obj, tag);
      InternalAddToUndoBefore(undoContext);
    }
    public void AddToUndoBeforeGroup(EUndoAction action, IEContainer container, EObject obj, object tag)
    {
      EUndoContext undoContext = new EUndoContext(action, container, obj, tag);
      if (currentUndoContext == null)
      {
        currentUndoContext = new EUndoContextGroup();
      }
      if (currentUndoContext is EUndoContextGroup)
      {
        EUndoContextGroup groupUndoContext = currentUndoContext as EUndoContextGroup;
        if (groupUndoContext.list.Count > 0)
        {
          EUndoContext uc = (EUndoContext)(groupUndoContext.list[groupUndoContext.list.Count - 1]) as EUndoContext;
          FinishAddToUndoAfter(uc);
        }
        groupUndoContext.list.Add(undoContext);
      }
      else
      {
        EError.Error(Err.BUG, "AddToUndoBeforeGroup: can not be mixed with AddToUndoBefore in one group");
      }
    }

    private static void FinishAddToUndoAfter(EUndoContext uc)
    {
      if (uc.container != null)
      {
        uc.newIndex = uc.container.GetContainerIndex(ref uc.obj);
      }
    }

    /// <summary>
    /// Speichert im Undobuffer die Parameter des aktuellen Zustands ab. Diese können
    /// dann später wieder im Falle von Statusänderungen wieder hergestellt werden. 
    /// Achtung: Wenn ein Zustand mit <see cref="Undo"/> wieder hergestellt wird, dann 
    /// werden die Informationen im Undobuffer gelöscht..
    /// </summary>
    /// <param name="obj">Das Objekt, welches abzuspeichern ist</param>
    public void AddToUndoBefore(EObject obj)
    {
      AddToUndoBefore(obj, null);
    }

    /// <summary>
    /// Speichert im Undobuffer die Parameter des aktuellen Zustands ab. Diese können
    /// dann später wieder im Falle von Statusänderungen wieder hergestellt werden. 
    /// Achtung: Wenn ein Zustand mit <see cref="Undo"/> wieder hergestellt wird, dann 
    /// werden die Informationen im Undobuffer gelöscht..
    /// </summary>
    /// <param name="obj">Das Objekt, welches abzuspeichern ist</param>
    /// <param name="tag">Ein Benutzerdefiniertes Tag zum Merken</param>
    public void AddToUndoBefore(EObject obj, object tag)
    {
      EUndoContext undoContext = new EUndoContext(obj, tag);
      InternalAddToUndoBefore(undoContext);
    }

    private void InternalAddToUndoBefore(EUndoContext undoContext)
    {
      if (currentUndoContext != null)
      {
        if (undoRedoErrorHandler != null)
        {
          undoRedoErrorHandler("AddToUndoBefore, AddToUndoAfter was missing before");
        }
        else
        {
          EError.Error(Err.BUG, "AddToUndoBefore, AddToUndoAfter was missing before");
        }
      }
      else
        currentUndoContext = undoContext;
    }
    /// <summary>
    /// Speichert im Undobuffer die Parameter des aktuellen Zustands ab. Diese können
    /// dann später wieder im Falle von Statusänderungen wieder hergestellt werden. 
    /// Achtung: Wenn ein Zustand mit <see cref="Undo"/> wieder hergestellt wird, dann 
    /// werden die Informationen im Undobuffer gelöscht.
    /// 
    /// Mit dieser Funktion kann nun das Undohandling für Ändeurungen, die auf des Daten in TorvoNo
    /// durchgeführt werden.
    /// </summary>
    /// 
    public void AddToUndoAfter()
    {
      IEUndoContext iuc = currentUndoContext;
      if (iuc == null)
      {
        if (undoRedoErrorHandler != null)
        {
          undoRedoErrorHandler("AddToUndoAfter, AddToUndoBefore was missing before");
          return;
        }
        else
        {
          EError.Error(Err.BUG, "AddToUndoAfter, AddToUndoBefore was missing before");
          currentUndoContext = null;
        }
      }
      else
      {
        if (iuc is EUndoContext)
        {
          EUndoContext uc = iuc as EUndoContext;
          FinishAddToUndoAfter(uc);
        }
        else if (iuc is EUndoContextGroup)
        {
          EUndoContextGroup groupUndoContext = iuc as EUndoContextGroup;
          if (groupUndoContext.list.Count > 0)
          {
            EUndoContext uc = (EUndoContext)(groupUndoContext.list[groupUndoContext.list.Count - 1]) as EUndoContext;
            FinishAddToUndoAfter(uc);
          }
        }
        AddToUndoList(iuc);
      }
    }
    public void AddToUndoList(IEUndoContext iuc)
    {
      currentUndoContext = null;
      currentUndoPos++;
      int len = undoList.Count - currentUndoPos;
      if (len > 1)
      {
        undoList.RemoveRange(currentUndoPos + 1, len - 1);
        undoList[currentUndoPos] = iuc;
      }
      else if (len == 1)
        undoList[currentUndoPos] = iuc;
      else
        undoList.Add(iuc);
    }
    public void CancelAddToUndoBefore()
    {
      if (currentUndoContext != null)
      {
        currentUndoContext = null;
      }
    }

    /// <summary>
    /// löscht den Undobuffer
    /// </summary>
    public void ClearUndoBuffer()
    {
      undoList.Clear();
      currentUndoPos = -1;
      currentUndoContext = null;
    }
    /// <summary>
    /// Benötigtes Modul anmelden. Dies wird von den einzelnen Klassenbibliotheken ausgeführt.
    /// </summary>
    /// <param name="moduleBase">Das Modul, welches die Abhängigkeit anmeldet.</param>
    /// <param name="name">Modulname</param>
    /// <param name="version">Modulversion</param>
    public static void RequiresModule(IEModuleBase moduleBase, string name, string version)
    {
      EModuleDefinition currentModuleDef = GetModuleDefinition(theEProjectData.moduleList, moduleBase.GetName());
      if (currentModuleDef == null)
      {
        EError.Error(Err.SEVERE, "module <" + moduleBase.GetName() + "> not found");
      }
      else
        currentModuleDef.dependencyList.Add(new ModuleDependency(name, version));
    }
    public void AddModuleAlias(IEModuleBase moduleBase, string aliasName)
    {
      EModuleDefinition currentModuleDefDef = moduleList.Find(delegate(EModuleDefinition emd2)
      {
        return emd2.moduleBase.Equals(moduleBase);
      });
      if (currentModuleDefDef == null)
      {
        throw new EBaseException("AddModuleAlias: Module not found:" + moduleBase.GetName());
      }
      currentModuleDefDef.aliasNames.Add(aliasName);
    }
    /// <summary>
    /// Einstiegspunkt für Module. Alle Module müssen sich hier anmelden. Das Modul wird in die
    /// Modulliste aufgenommen und anschließend mit InitModule initialisiert.
    /// 
    /// Beispiel aus DatabaseUI:
    ///       EProjectData eProjectData = new EProjectData();
    ///       eProjectData.AddModule(DefEdUIDefinitionModule.Init(pm));
    ///       eProjectData.AddModule(DatabaseUIDefinitionModule.Init(pm));
    /// </summary>
    /// <param name="moduleBase">Das anzumeldende Modul</param>
    public void AddModule(IEModuleBase moduleBase)
    {
      if (GetModuleDefinition(moduleBase.GetName()) != null)
      {
        EError.Error(Err.SEVERE, "module <" + moduleBase.GetName() + "> already defined");
        return;
      }
      lastAddedModule = new EModuleDefinition(moduleBase, moduleBase.GetName(), moduleBase.GetVersion());
      moduleList.Add(lastAddedModule);
      moduleBase.InitModule();
    }
    static EModuleDefinition GetModuleDefinition(EList<EModuleDefinition> list, string name)
    {
      foreach (EModuleDefinition tmp in list)
      {
        if (tmp.name.Equals(name)) return tmp;
      }
      return null;
    }
    static EModuleDefinition GetModuleDefinition(EList<EModuleDefinition> list, EModuleDefinition emdHere)
    {
      foreach (EModuleDefinition currentModuleDefDef2 in list)
      {
        if (currentModuleDefDef2.name.Equals(emdHere.name))
          return currentModuleDefDef2;
        // test by aliasNames
        foreach (string alias1 in emdHere.aliasNames)
        {
          if (alias1.Equals(currentModuleDefDef2.name))
          {
            currentModuleDefDef2.name = emdHere.name;
            return currentModuleDefDef2;
          }
        }
      }
      return null;
    }
    EModuleDefinition GetModuleDefinition(string name)
    {
      return GetModuleDefinition(moduleList, name);
    }
    /// <summary>
    /// Do the module dependency check. It is possible to specify the minimum version of a module that
    /// is needed, in case that different projects are handled in one application. If there is a name
    /// and version mismatch, then an error message comes out.
    /// </summary>
    /// <returns>Module dependency check ok or not</returns>
    public bool CheckDependencies(out string msg)
    {
      msg = null;
      foreach (EModuleDefinition emd in moduleList)
      {
        foreach (ModuleDependency emdd in emd.dependencyList)
        {
          EModuleDefinition emd2 = this.GetModuleDefinition(emdd.name);
          if (emd2 == null)
          {
            msg = "Module <" + emd.name + "> requires module <" + emdd.name + ">, not installed";
            return false;
          }
          if (CompareVersions(emd2.version, emdd.version) < 0)
          {
            msg = "Module <" + emd.name + "> requires version: <" + emdd.version + "> of module: <" + emdd.name + ">, installed is: <" + emd2.version + ">";
            return false;
          }
        }
      }
      return true;
    }
    private static int CompareVersions(string a, string b)
    {
      try
      {
        return new Version(a).CompareTo(new Version(b));
      }
      catch (Exception)
      {
        return a.CompareTo(b);
      }
    }
    public bool SerializeModules(ESerializeContext serializeContext)
    {
      long lenStream;
      try
      {
        ETraceDaily.Trace("io", "SerializeModules: before new FileStream()", ETraceType.Nothing);
        serializeContext.stream = new FileStream(serializeContext.fileName, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.None);
        ETraceDaily.Trace("io", "SerializeModules: after new FileStream()", ETraceType.Nothing);
      }
      catch (Exception ex)
      {
        ETraceDaily.Trace("io", ex);
        ESerializeContext.PromptIoException(ex, serializeContext.fileName, false);
        return false;
      }
      foreach (EModuleDefinition emd in moduleList)
      {
        ETraceDaily.Trace("io", "SerializeModules: before OnBeforeProjectSave(), emd.moduleBase.GetName() = " + emd.moduleBase.GetName(), ETraceType.Nothing);
        emd.baseObj = emd.moduleBase.OnBeforeProjectSave();
      }
      try
      {
        ETraceDaily.Trace("io", "SerializeModules: before Serialize()", ETraceType.Nothing);
        serializeContext.formatter.Serialize(serializeContext.stream, moduleList);
        ETraceDaily.Trace("io", "SerializeModules: after Serialize()", ETraceType.Nothing);
      }
      catch (Exception ex)
      {
        ETraceDaily.Trace("io", ex);
        throw ex;
      }
      finally
      {
        lenStream = serializeContext.stream.Length;
        ETraceDaily.Trace("io", "SerializeModules: before serializeContext.stream.Close()", ETraceType.Nothing);
        (serializeContext.stream as FileStream).Flush(true);
        serializeContext.stream.Close();
        ETraceDaily.Trace("io", "SerializeModules: after serializeContext.stream.Close()", ETraceType.Nothing);
      }
      System.IO.FileInfo info = new System.IO.FileInfo(serializeContext.fileName);
      long lenSaved = info.Length;
      ETraceDaily.Trace("io", "SerializeModules: lenStream = " + lenStream + ", lenSaved = " + lenSaved, lenStream == lenSaved ? ETraceType.Nothing : ETraceType.FLOW_INFO);
      if (lenStream > 0 && lenSaved != lenStream)
      {
        System.Windows.Forms.MessageBox.Show("Die Projekt-Datei konnte nicht komplett gespeichert werden.\n" +
                                             "\nTatsächliche Länge: " + lenSaved.ToString("N0") + " Byte (statt " + lenStream.ToString("N0") + " Byte)." +
                                             "\n\nBitte wiederholen Sie den Speichervorgang, gegebenenfalls auf eine andere Datei oder ein anderes Dateisystem", "Fehler beim Sichern des Projekts",
                                             System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        return false;
      }
      return true;
    }
    public delegate Stream StreamDelegate(Stream stream);

    public EProjectData.StreamDelegate ProjectFileFilter;
    Stream maybeChangeStream(Stream stream)
    {
      if (this.ProjectFileFilter != null)
      {
        return ProjectFileFilter(stream);
      }
      else
      {
        return stream;
      }
    }
    public bool DeserializeModules(ESerializeContext serializeContext)
    {
      EList<EModuleDefinition> liesImportModuleList;

      try
      {
        ETraceDaily.Trace("io", "DeserializeModules(), path:" + serializeContext.fileName, ETraceType.Nothing);
        Stream stream = new FileStream(serializeContext.fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
        ETraceDaily.Trace("io", "DeserializeModules() stream opened", ETraceType.Nothing);
        stream = maybeChangeStream(stream);
        ETraceDaily.Trace("io", "DeserializeModules() ChangeStream opened", ETraceType.Nothing);
        serializeContext.stream = stream;
      }
      catch (Exception ex)
      {
        ETraceDaily.Trace("io", "DeserializeModules() Exception 1: " + ex.Message, ETraceType.Nothing);
        ESerializeContext.PromptIoException(ex, serializeContext.fileName, true);
        return false;
      }
      liesImportModuleList = null;
      EObject.ResetLastUsedId();
      try
      {
        liesImportModuleList = (EList<EModuleDefinition>)serializeContext.formatter.Deserialize(serializeContext.stream);
      }
      catch (Exception ex)
      {
        ETraceDaily.Trace("io", "DeserializeModules() Exception 2: " + ex.Message, ETraceType.Nothing);
        throw ex;
      }
      finally
      {
        serializeContext.stream.Close();
        ETraceDaily.Trace("io", "DeserializeModules(), stream closed", ETraceType.Nothing);
      }

      foreach (EModuleDefinition emdHere in this.moduleList)
      {
        EModuleDefinition emdThere = EProjectData.GetModuleDefinition(liesImportModuleList, emdHere);
        string name = emdHere.name, version = emdHere.version;
        if (emdThere != null)
        {
          emdHere.baseObj = emdThere.baseObj;
          name = emdThere.name;
          version = emdThere.version;
        }
        else  // nix empfangen, 
        {
          emdHere.baseObj = null;
        }
        emdHere.moduleBase.OnAfterProjectLoad(emdHere.baseObj, name, version);
      }
      ETraceDaily.Trace("io", "DeserializeModules(), finished", ETraceType.Nothing);
      return true;
    }
  }
  public class ESerializeContext
  {
    public static ISetSerializationBinder ISetSerializationBinder;
    
    string _fileName;
    string _errors;
    [NonSerialized]
    internal Stream stream;
    [NonSerialized]
    internal int currentPos;
    public IFormatter formatter;

    public string fileName
    {
      get { return _fileName; }
    }
    public string errors
    {
      get { return _errors; }
      internal set { this._errors = value; }
    }
    static IFormatter GenerateFormatter()
    {
      BinaryFormatter bFormatter;
      IFormatter formatter;

      bFormatter = new BinaryFormatter();
      bFormatter.Binder = new ESerializationBinder();
      formatter = bFormatter;
      return formatter;
    }
    public ESerializeContext(string pathName)
    {
      _fileName = pathName;
      this.stream = null;
      currentPos = 0;
      formatter = GenerateFormatter();
    }
    public ESerializeContext(string pathName, bool doWriteTypeAttribute)
    {
      _fileName = pathName;
      this.stream = null;
      currentPos = 0;
      InitXMLSerialization();
      formatter = new XmlFormatter.XmlFormatterGenerics(doWriteTypeAttribute);
    }

    static bool xmlInit = false;

    void InitXMLSerialization()
    {
      if (!xmlInit)
      {
        EPerformance perf = new EPerformance();
        System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
        foreach (System.Reflection.Assembly ass in assemblies)
        {
          if (!ass.GetName().Name.StartsWith("Microsoft.") && !ass.GetName().Name.StartsWith("System."))
            XmlFormatter.XmlFormatterGenerics.RegisterAssembly(ass);
        }
        xmlInit = true;
      }
    }
    public void Serialize(object obj, bool throwException)
    {
      try
      {
        // open FileStream existing or new
        stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
        // and serialize into the FileStream - creates a new file
        formatter.Serialize(stream, obj);
      }
      catch (IOException ex)
      {
        PromptIoException(ex, fileName, false);
      }
      catch (SystemException ex)
      {
        PromptIoException(ex, fileName, false);
      }
      catch (Exception ex)
      {
        if (throwException)
          throw new EBaseException("unable to serialize to file:" + fileName + "\nException:" + ex.Message + "\n" + ex.StackTrace);
        EError.Exception(Err.SEVERE, ex, "Serialize");
      }
      finally
      {
        if (stream != null)
        {
          // and close the FileStream
          stream.Close();
        }
      }
    }

    public object Deserialize(bool throwException)
    {
      // open existing FileStream
      try
      {
        stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
      }
      catch (Exception ex)
      {
        if (throwException)
          throw new EBaseException("unable to open file,\nException:" + ex.Message + "\n" + ex.StackTrace);
        PromptIoException(ex, fileName, true);
        return null;
      }

      try
      {
        SerializationBinder binder = formatter.Binder;
        return formatter.Deserialize(stream);
      }
      catch (IOException ex)
      {
        if (throwException)
          throw new EBaseException("unable to deserialize from file,\nException:" + ex.Message + "\n" + ex.StackTrace);
        PromptIoException(ex, fileName, true);
        return null;
      }
      catch (SystemException ex)
      {
        if (throwException)
          throw new EBaseException("unable to deserialize from file (system exception),\nException:" + ex.Message + "\n" + ex.StackTrace);
        PromptIoException(ex, fileName, true);
        return null;
      }
      catch (Exception ex)
      {
        if (throwException)
          throw new EBaseException("unable to deserialize file:" + fileName + "\nException:" + ex.Message + "\n" + ex.StackTrace);
        EError.Exception(Err.SEVERE, ex, "Deserialize, Deserialize");
        return null;
      }
      finally
      {
        stream.Close();
      }
    }

    public static void PromptIoException(Exception ex, string fileName, bool isRead)
    {
      System.Windows.Forms.MessageBox.Show
            (string.Format(isRead ? ELoc.Get("ESerializeContext.IoErrorRead", "Fehler beim Lesen von Datei: {0}") :
                                    ELoc.Get("ESerializeContext.IoErrorWrite", "Fehler beim Schreiben auf Datei: {0}"), fileName)
             + "\n\n" + ELoc.Get("ESerializeContext.IoErrorCause", "Fehlermeldung") + ":\n" + ex.Message);
    }

    [Serializable()]
    public class ESerialWrapper : EObject
    {
      public string ApplicationName;
      public string ApplicationVersion;

      public EObject eobj;      // the serialized object
    }
    public static void SerializeWrappedEObject(EObject eobj, string fileName)
    {
      ESerialWrapper sw = new ESerialWrapper();
      sw.ApplicationName = ZENTEFEN.UI.Frontend.ZENTEFENApplicationBase.InstanceBase.ApplicationName;
      sw.ApplicationVersion = ZENTEFEN.UI.Frontend.ZENTEFENApplicationBase.InstanceBase.ApplicationVersionString;
      sw.eobj = eobj;

      ESerializeContext esc = new ESerializeContext(fileName);
      esc.Serialize(sw, true);
    }
    public static EObject DeserializeWrappedEObject(string fileName, DeepCopyContext dce)
    {
      ESerializeContext esc = new ESerializeContext(fileName);

      if (ISetSerializationBinder != null)
      {
        ISetSerializationBinder.SetDeserializationBinder(esc);
      }

      return DeserializeWrappedEObject(esc, dce);
    }
    public static EObject DeserializeWrappedEObject(ESerializeContext esc, DeepCopyContext dce)
    {
      EObject.loadingAddon = true;
      object o = null;
      try
      {
        o = esc.Deserialize(true);
      }
      catch (Exception)
      {
        throw;
      }
      finally
      {
        EObject.loadingAddon = false;
      }
      if (!(o is ESerialWrapper))
      {
        throw new EBaseException("deserialzied object is not ESerialWrapper");
      }
      ESerialWrapper sw = o as ESerialWrapper;
      if (dce != null)
      {
          sw.eobj = sw.eobj.DeepCopyOrClone(false, dce);

      }
      return sw.eobj;
    }
#if !COMPACT_FRAMEWORK
    public static object DeserializeWrappedEObject(string fileName)
    {
      return DeserializeWrappedEObject(fileName, null);
    }
#endif
  }
}
