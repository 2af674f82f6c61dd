/*
 * Builds the window that lists acts. Each production document in the store report whose number
 * matches a code in the checked-acts cache gets a button for a sent act, and each to-send cache
 * entry not already matched gets a button for an unsent act. Either button closes this window and
 * opens CreateDocWpf in the matching state for the act's Guid, taken from the button's Uid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeDor.Front.Plugin.DeliveryStick.Models;
using Resto.Front.Api.UI;
using Resto.Front.Api;
using System.Windows.Controls;
using LormeDor.Front.UI;

namespace LormeDor.Front.Plugin.DeliveryStick.WPF
{
    public partial class AllDocuments
    {
        private IViewManager viewManager;
        /// <summary>
        /// Static, so it holds the most recently opened editor across AllDocuments instances.
        /// </summary>
        private static CreateDocWpf createDocWpf { get; set; }
        /// <summary>
        /// Document numbers already handled, so a document reported on several rows, for example
        /// three rows for one number, yields only one button.
        /// </summary>
        private List<string> documentNum = new List<string>();
        /// <summary>
        /// Guids of cached acts matched to server documents; the second loop skips these so an act
        /// is not listed as both sent and unsent.
        /// </summary>
        private List<Guid> documentIds = new List<Guid>();
        public AllDocuments(IViewManager vm)
        {
            viewManager = vm;
            InitializeComponent();

            var actToCheck = new ActToCheckCache();
            foreach (var item in IikoApiClient.Instance.GetStoreReport().StoreReportItemDto)
            {
                if (!documentNum.Contains(item.DocumentNum))
                {
                    documentNum.Add(item.DocumentNum);

                    var actCache = actToCheck._instanse.Items.FirstOrDefault(x => x.Code == item.DocumentNum);
                    if (actCache != null)
                    {

                        documentIds.Add(actCache.GuidCache);

                        var button = new Button()
                        {
                            Background = System.Windows.Media.Brushes.White,
                            Content = item.Date + " Номер документа : " + item.DocumentNum + " " + PluginContext.Operations.GetProductById(new Guid(item.Product)).Name,
                            Uid = actCache.GuidCache.ToString()
                        };
                        button.Click += BtnOpenSendedClick;
                        stack.Children.Add(button);
                    }
                }
            }

            var actToSend = new ActToSendCache();
            foreach (var item in actToSend._instanse.Items)
            {
                if (!documentIds.Contains(item.GuidCache))
                {
                    // The label uses the first product, so an entry with an empty Products list
                    // throws here.
                    var button = new Button()
                    {
                        Background = System.Windows.Media.Brushes.White,
                        Content = "Акт не отправлен на сервер, " + PluginContext.Operations.GetProductById(item.Products[0].ProductId).Name,
                        Uid = item.GuidCache.ToString()
                    };
                    button.Click +=  BtnOpenSavedClick;
                    stack.Children.Add(button);
                }
            }
        }

        private void BtnOpenSendedClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
            var tb = (Button)e.OriginalSource;
            // The new dialog is created and shown through the UI dispatcher after this window has
            // been closed.
            UiDispatcher.DispatcherCallback(() =>
            {
                createDocWpf = new CreateDocWpf(viewManager, ActState.Sended, tb.Uid);
                createDocWpf.ShowDialog();
            });
        }
        private void BtnOpenSavedClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
            var tb = (Button)e.OriginalSource;
            UiDispatcher.DispatcherCallback(() =>
            {
                createDocWpf = new CreateDocWpf(viewManager, ActState.Saved, tb.Uid);
                createDocWpf.ShowDialog();
            });
        }
        private void CloseButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
