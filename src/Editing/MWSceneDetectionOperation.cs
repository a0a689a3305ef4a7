using System;
using System.ComponentModel;
namespace SelleVan.Editing{public sealed class MWSceneDetectionOperation:IDisposable{private BackgroundWorker _worker;internal MWSceneDetectionOperation(BackgroundWorker worker){_worker=worker;}public bool IsBusy{get{return _worker!=null&&_worker.IsBusy;}}public void CancelAsync(){if(_worker!=null){_worker.CancelAsync();if(Router.ExternalFunctionManager!=null){Router.ExternalFunctionManager.CancelSceneDetection();}}}public void Dispose(){if(_worker!=null){_worker.Dispose();_worker=null;}}}}
