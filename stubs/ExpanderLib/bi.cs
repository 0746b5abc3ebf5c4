// Stand-in for the control library calvirix.ControlLib.ExpanderLib: the pair bi<T1,T2> that
// Views/ContentsListCtrl/UC_ContentsDataContainer_.xaml.cs sets as an Expander's DataContext.
namespace calvirix.ControlLib.ExpanderLib
{
    public class bi<T1, T2>
    {
        public bi(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; }

        public T2 Second { get; }
    }
}
