/*
 * Creates its own view model, binds it as the data context and gives it a close action, so the OK
 * and Cancel commands close this view. Model returns the values that OK stored.
 */
using System.Windows;
using SkyscraperClientHost.ViewModel;

namespace SkyscraperClientHost.View
{
    public partial class TheView
    {
        TheViewModel m_viewModel;

        public TheView()
        {
            InitializeComponent();
            m_viewModel = new TheViewModel();
            DataContext = m_viewModel;

            if (m_viewModel.CloseAction == null)
            {
                m_viewModel.CloseAction = () => this.Close();
            }
        }

        public Model.TheModel Model
        {
            get
            {
                return m_viewModel.Model;
            }
        }

        public TheViewModel ViewModel
        {
            get
            {
                return m_viewModel;
            }
        }
    }
}
