using System.Linq;

namespace SelleVan.EffectProperties.Interface
{
    /// <summary>
    /// State transfer named by action.
    /// A action is trigged by a event in UI. The relationship between action and state transfer:
    /// A action can transfer a state to others. e.g. Delta can transter state to Stopped,Started,PauseBegin and PauseEnd.
    /// State transfer is synchronous. When we describe that: 'action A transfer state from A to B'. We means B is the state after
    /// current call of Excute method you can execute by state A. 
    /// </summary>
    public enum ChangeStateAction
    {
        Start,
        Delta,
        Completed,
        SmallerThanMin,  //added for 8694
        LargerThanMax,  //added for 8694
    }
}
