/*
 * Shows an article in a web view with a busy indicator. The constructor points the browser at the
 * article URL for the current user and culture, then marks the current article as expired. The
 * navigated handler hides the indicator on success; on failure it shows an alert and then pops the
 * page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Seldania
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticlesPage : BaseContentPage
    {
        private ActivityModel _activity;

        public ArticlesPage(int? articleId = null)
        {
            // Xamlですでに定義したUI要素を関連付ける
            InitializeComponent();

            // アクティビティ オブジェクトの作成 
            _activity = new ActivityModel { IsBusy = true };

            this.AddActivityIndicator(_activity, App.PrimaryColor);
            
            this.AddNavigationBarOnAndroid();

            NavigationPage.SetBackButtonTitle(this, "");

            // With no signed-in user the id is null, and a null articleId is passed through
            // unchanged.
            browser.Source = Api.GetArticleUrl(State.User?.Id, Localize.GetCurrentCultureInfo(), articleId);

            // もう読んだから
            State.MarkCurrentArticleAsExpired();
        }

        /// <summary>
        /// ページの読み込み時
        /// </summary>
        private async void HandleNavigated(object sender, WebNavigatedEventArgs args)
        {
            if (args.Result != WebNavigationResult.Success)
            {
                await Popup.DisplayAlertAsync(this, AppResources.Error, AppResources.MessageErrorLoading, AppResources.Ok);

                await ThreadHelper.RunAtomic("ArticlesPage.Pop", async () =>
                    {
                        // Pops only while an ArticlesPage is still current, so a page navigated to
                        // during the alert is not removed.
                        if (App.CurrentPage is ArticlesPage)
                            await App.Navigation.PopAsync();
                    }
                    );
            }
            else
            {
                // 完了したのでスピナーを隠す
                _activity.IsBusy = false;
            }
        }
    }
}
