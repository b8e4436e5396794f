/*
 * Empty MVVM Light view model base that adds nothing to ViewModelBase.
 */
namespace VallaLia.ViewModel;

public class BaseMainViewModel : GalaSoft.MvvmLight.ViewModelBase { }
