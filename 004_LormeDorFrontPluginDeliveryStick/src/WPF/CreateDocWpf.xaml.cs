using System;
using System.Linq;
using System.Windows;
using LormeDor.Front.Plugin.DeliveryStick.Models;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace LormeDor.Front.Plugin.DeliveryStick.WPF
{
    /// <summary>
    /// Shows one act from the caches: its products and, once sent, its server document number. A
    /// saved act can be sent from here as a production document.
    /// </summary>
    public partial class CreateDocWpf
    {
        private readonly IViewManager viewManager;
        private readonly NewActCache act;

        /// <summary>
        /// Opens the act with that Guid (as text), saved or sent.
        /// </summary>
        public CreateDocWpf(IViewManager vm, ActState state, string actId)
        {
            viewManager = vm;
            InitializeComponent();

            var id = new Guid(actId);
            act = new ActToSendCache().CheckAct(id);
            foreach (var product in act?.Products ?? Enumerable.Empty<ProductionDocumentItem>())
            {
                ProductsList.Items.Add(PluginContext.Operations.GetProductById(product.ProductId).Name + ": " + product.Amount);
            }

            if (state == ActState.Saved)
            {
                LabelTitle.Content = "Акт не отправлен на сервер";
                SendButton.Visibility = act != null ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                var code = new ActToCheckCache()._instanse.Items.FirstOrDefault(x => x.GuidCache == id);
                LabelTitle.Content = "Номер документа : " + code?.Code;
            }
        }

        private void SendButtonClick(object sender, RoutedEventArgs e)
        {
            var result = IikoApiClient.Instance.ProductionDocument(new ProductionDocumentModel
            {
                DateIncoming = DateTime.Now,
                Items = act.Products
            });
            if (result != null && result.Valid)
            {
                // The act stays in ActToSendCache; AllDocuments leaves it out of the unsent list once
                // the server reports its number.
                new ActToCheckCache().CheckAndAdd(new ActCodeCache { GuidCache = act.GuidCache, Code = result.DocumentNumber }, act.GuidCache);
                LabelTitle.Content = "Номер документа : " + result.DocumentNumber;
                SendButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                StatusText.Text = result?.ErrorMessage ?? "Сервер не принял документ";
            }
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
