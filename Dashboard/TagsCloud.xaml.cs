using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ElementsCloud;
using Extensions;

namespace Dashboard
{
    /// <summary>
    /// Interaction logic for TagsCloud.xaml
    /// </summary>
    public partial class TagsCloud : Window
    {
        public TagsCloud()
        {
            InitializeComponent();
            // Tags load in the constructor, before the Loaded event.
            LoadTagsCloud();
        }



        private void LoadTagsCloud()
        {
            try
            {
                MyDashBoardNS.SmartLibraryM slm = new MyDashBoardNS.SmartLibraryM();
                // If the query reports failure, the cloud is left unset and Run is not called.
                if (slm.GetSmartLibTagsCloud())
                {
                    List<ElementsCloudItem> items = new List<ElementsCloudItem>();
                    // With no rows, an empty collection is still assigned and Run still called.
                    if (slm.dvData.Count > 0)
                    {
                        for (int i = 0; i < slm.dvData.Count; i++)
                        {
                            ElementsCloudItem it = new ElementsCloudItem();
                            Hyperlink lnk = new Hyperlink();
                            lnk.Inlines.Add(slm.dvData[i]["Data"].ToStringFromObject());
                            // Tag keeps the tag text so the click handler can read the search
                            // keyword without walking the inlines.
                            lnk.Tag = slm.dvData[i]["Data"].ToStringFromObject();
                            lnk.Click += new System.Windows.RoutedEventHandler(lnk_Click);
                            lnk.Foreground = Brushes.Gray;
                            // Removes the default hyperlink underline. MouseEnter and MouseLeave
                            // add and remove it on hover.
                            lnk.TextDecorations = null;
                            lnk.MouseEnter += new MouseEventHandler(this.OnMouseEnter);
                            lnk.MouseLeave += new MouseEventHandler(this.OnMouseLeave);
                            ////We need a TextBlock inside which to put this Hyperlink, and this TextBlock will be added to the CloudItem's hosting Canvas
                            TextBlock tblk = new TextBlock();
                            tblk.Inlines.Add(lnk);
                            ////Text should be added to the CloudItem's Canvas
                            it.Children.Add(tblk);
                            //Now, our new modified element is to be added to the collection
                            items.Add(it);
                        }
                    }
                    // The collection must be assigned before Run.
                    this.cloud.ElementsCollection = items;
                    cloud.Run();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }
        
        private void OnMouseEnter(object sender, EventArgs e)
        {
            var item = sender as Hyperlink;
            if (item != null)
            {
                item.TextDecorations = TextDecorations.Underline;
            }
        }
        private void OnMouseLeave(object sender, EventArgs e)
        {
            var item = sender as Hyperlink;
            if (item != null)
            {
                item.TextDecorations = null;
            }
        }        
        private void lnk_Click(object o, RoutedEventArgs e)
        {
            try
            {
                Hyperlink lnk = o as Hyperlink;
                if (lnk != null)
                {
                    _MyDashboard dashboard = System.Windows.Application.Current.MainWindow as _MyDashboard;
                    // The keyword box is filled before the library search is started, and this
                    // window closes only after both steps.
                    dashboard.txtSmartLibKeyword.Text = lnk.Tag.ToStringFromObject();
                    dashboard.GetSmartLibList();

                    Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _MyDashboard dashboard=System.Windows.Application.Current.MainWindow as _MyDashboard;

            // Tells the main window on load that this window is open, passing an empty string.
            dashboard.TagsCloudWindowOpened(string.Empty);
        }        
    }
}
