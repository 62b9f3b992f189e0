/*
 * Shows a progress meter with a shadow window over a parent form, creating both on demand and
 * tearing them down together. the_state records whether the pair exists, so MeterOn and MeterOff
 * can be called repeatedly. CallbackProgress switches the meter on by itself before passing each
 * percentage.
 */
using System.Windows.Forms;

namespace Library
{
	/// <summary>
	/// プログレスメーターの管理
	/// </summary>
	public class PopupMeter
	{
		// プライベートデータ
		private Form ParentForm;
		private float GrowRate;
		/// <summary>
		/// True exactly while TheShadow and TheMeter exist and are shown.
		/// </summary>
		private bool the_state;
		private FormShadow  TheShadow;
		private FormMeter TheMeter;
		// コンストラクタ
		public PopupMeter(Form parent_form)
		{
			ParentForm = parent_form;
			GrowRate = 1.0F;
			// 状態は常にオフとして開始
			the_state = false;
			TheShadow = null;
			TheMeter = null;
		}
		public PopupMeter(Form parent_form, float grow_rate)
		{
			ParentForm = parent_form;
			GrowRate = grow_rate;
			// 状態は常にオフとして開始
			the_state = false;
			TheShadow = null;
			TheMeter = null;
		}
		// デストラクタ
		~PopupMeter()
		{
			// オンならオフにする
			MeterOff();
		}
		public bool State
		{
			get
			{
				return the_state;
			}
		}
		/// <summary>
		/// Can serve as a progress callback: every call turns the meter on if needed, forwards the
		/// percentage and pumps pending messages so the meter repaints during work on the UI
		/// thread.
		/// </summary>
		public bool CallbackProgress(int Percent)
		{
			// オフだったらオンにする
			MeterOn();
			// ﾒｰﾀｰに進捗情報を送る
			TheMeter.Percent = Percent;
			// イベントループ（メーターにサービスを与える。)
			Application.DoEvents();
			// The result is always false.
			return false;
		}
		//プログレスメーターをオンにする
		public void MeterOn()
		{
			if ( ! the_state ) {
				// 状態を変更する
				the_state = true;
				// メーターの影を作る
				TheShadow = new FormShadow();
				// The shadow is started before the meter, then sized to it with ShadowTo before
				// FadeIn.
				TheShadow.Start(ParentForm);
				// メーターを作る
				TheMeter = new FormMeter(GrowRate);
				TheMeter.Start(ParentForm);
				// 影を形成する
				TheShadow.ShadowTo(TheMeter);
				TheShadow.FadeIn(TheMeter);
				// 絵を描いてもらう
				Application.DoEvents();
			}
		}
		//プログレスメーターをオフにする
		public void MeterOff()
		{
			if ( the_state ) {
				// 影をフェードアウト
				TheShadow.FadeOut(TheMeter);
				TheShadow.Stop();
				// メーターを停止
				TheMeter.Stop();
				TheShadow.Dispose();
				// Both forms are disposed and cleared, so the next MeterOn builds fresh ones.
				TheMeter.Dispose();
				TheShadow = null;
				TheMeter = null;
				the_state = false;
			}
		}
	}
}
