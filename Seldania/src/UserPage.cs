/*
 * Shows one user's information by binding the page to a view model built for the given user ID,
 * and starts loading its data each time the page appears.
 */
using Xamarin.Forms;

namespace Seldania {
	/// <summary>
	/// ユーザー情報一覧画面
	/// </summary>
	public partial class UserPage : ContentPage {

		/// <summary>
		/// ビューモデル
		/// </summary>
		UserViewModel _viewModel;

		public UserPage(string userId) {
			InitializeComponent();

			// ビューモデル作成
			_viewModel = new UserViewModel(this.Navigation, userId);
			// ローディング
			this.AddActivityIndicator(_viewModel, App.PrimaryColor);
			// Androidの場合に限りナビゲーションバーを追加
			this.AddNavigationBarOnAndroid(_viewModel, false);

			// バインディング
			this.BindingContext = _viewModel;
		}

		/// <summary>
		/// The load is not awaited, so the page appears before loading ends, and it reruns on every
		/// return to this page.
		/// </summary>
		protected override void OnAppearing() {
			base.OnAppearing();

			// 非同期処理
			_viewModel.LoadAsync();
		}

	}

}
