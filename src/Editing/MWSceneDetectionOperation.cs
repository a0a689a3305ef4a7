using System;
using System.ComponentModel;
namespace SelleVan.Editing{public sealed class MWSceneDetectionOperation:IDisposable{private BackgroundWorker _worker;internal MWSceneDetectionOperation(BackgroundWorker worker){_worker=worker;}public bool IsBusy{get{return _worker!=null&&_worker.IsBusy;}}public void CancelAsync(){if(_worker!=null){_worker.CancelAsync();if(SelleVan.Common.AMCMethods.ExpressFunc!=null){SelleVan.Common.AMCMethods.ExpressFunc.CancelDetection(SelleVan.Common.ExtDetectionType.WBDDetectionType);}}}public void Dispose(){if(_worker!=null){_worker.Dispose();_worker=null;}}}}
