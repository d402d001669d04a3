/*
 * Drives TapTap sign-in through the reflection wrappers TapTapLogin and TapTapAntiAddiction and
 * turns their outcomes into combo SDK events. Init must run first, because it registers the
 * anti-addiction callback, and that callback is where a successful login completes. Login or
 * AutoLogin get the token, fetch the profile, keep both in fields and then start anti-addiction
 * with the profile's unionid. The SDK answers through the callback, and code 500 builds a
 * credential from the stored token and profile. Whether auto-login is on is kept in user prefs
 * under a single key.
 */
using System;
using UnityEngine;
using _Core;
using _Combo.Events;
using Newtonsoft.Json;
using _Combo;

namespace Valtetix.ComboSDK.Windows.TapTap 
{
	public class TapTapManager : Singleton<TapTapManager>
	{
		/// <summary>
		/// This field is separate from the Singleton&lt;TapTapManager&gt; base; the callers shown
		/// here use GetInstance, which creates the instance on first call.
		/// </summary>
		private static TapTapManager _instance = null;
		private const string autoLoginKey = "combosdk_taptap_auto_login";
		/// <summary>
		/// Set by Login or AutoLogin and read by the code-500 branch of the callback; it stays null
		/// until a token has been obtained.
		/// </summary>
		private TapTapLoginResult loginResult = null;
		private TapTapProfile tapTapProfile = null;

		private TapTapManager() {
		}

		public static TapTapManager GetInstance() {
			if (_instance == null)
			{
				if (_instance == null)
				{
					_instance = new TapTapManager();
				}
			}
			return _instance;
		}

		// 初始化
		public void Init() {
			TapTapLogin.Init(Config.clientId, true, true);
            TapTapAntiAddiction.Init(Config.clientId,  true, true);
			// Anti-addiction outcomes after StartupWithTapTap arrive here as codes. Branches that
			// report success or failure also raise CloseLoginViewEvent, while 1000/1001 only raise
			// a switch-account event and 1030/1050 do nothing.
			TapTapAntiAddiction.SetAntiAddictionCallback((code,extra)=>{
				switch (code)
				{
					case 500:// 成年人认证
					{
						// Without an openid the account cannot be identified, so the attempt is
						// reported as an expired credential rather than a success.
						if(string.IsNullOrEmpty(tapTapProfile.openid)){
							LoginError injectedError = new LoginError("taptap", LoginErrorType.ACCOUNT_INVALID, null, "profile.openid is not available");
							Event<LoginFailedEvent>.Invoke(new LoginFailedEvent { error = new InternalError(I18n.T("credential_expired_error"),injectedError) });
							Event<CloseLoginViewEvent>.Invoke();
						}else{
							TaptapCredential credential = new TaptapCredential
							{
								kid = loginResult.kid,
								macKey = loginResult.macKey,
								ageRange = TapTapAntiAddiction.GetAgeRange(),
								name = tapTapProfile.name
							};
							// When TaptapMustLinkGalnoNor is set, success is deferred: the openid
							// and credential go to a link check instead of LoginSuccessEvent, and
							// the login view is not closed here.
							if (Singleton<GlobalParameters>.Instance.TaptapMustLinkGalnoNor)
							{
								Event<CheckLinkIdentityEvent>.Invoke(new CheckLinkIdentityEvent { externalId = tapTapProfile.openid , credential = credential});
							}
							else
							{
								Event<LoginSuccessEvent>.Invoke(new LoginSuccessEvent { credential = credential});
								Event<CloseLoginViewEvent>.Invoke();
							}
						}
					}
					break;
					case 1000:// 登出成功
					case 1001:// 切换账号
					{
						Event<LoginSwitchAccountEvent>.Invoke(new LoginSwitchAccountEvent { });
					}
					break;
					case 1030:// 7天内游客禁止登陆
					{
						// NOP
					}
					break;
					case 1050:// 游客累计游戏时长超过3小时
					{
						// NOP
					}
					break;
					case 9002:// 取消认证游客
					{
						LoginError injectedError = new LoginError("taptap", LoginErrorType.REAL_NAME_NOT_SUPPORT, 9002, I18n.T("real_name_cancelled_error"));
						Event<LoginFailedEvent>.Invoke(new LoginFailedEvent { error = new InternalError(I18n.T("real_name_required_error"),injectedError) });
						Event<CloseLoginViewEvent>.Invoke();
					}
					break;
					case 1100:// 三方用户成年人过期
					{
						// Acknowledging the alert calls this manager's Logout, which ends both the
						// TapTap login and the anti-addiction session.
						Singleton<UIController>.Instance.ShowAlertView(I18n.T("common_dialog_title"),I18n.T("fangchenmi_taptap_age_dialog_text"),I18n.T("acknowledge_button"),()=>{Logout();},AlertViewStyle.OK);
					}
					break;
					case 1200:// 网络拉取失败
					{
						LoginError injectedError = new LoginError("taptap", LoginErrorType.UNKNOWN_ERROR, 1200, "", new NetworkError());
						Event<LoginFailedEvent>.Invoke(new LoginFailedEvent { error = new InternalError(I18n.T("network_error"),injectedError) });
						Event<CloseLoginViewEvent>.Invoke();
					}
					break;
					default:
					{
						Event<LoginFailedEvent>.Invoke(new LoginFailedEvent { error = new InternalError(extra) });
						Event<CloseLoginViewEvent>.Invoke();
					}
					break;
				}
			});
		}

		// 登录
		public async void Login() {
			// The success lambda is async, so LoginAsync returns before the profile fetch
			// finishes. Cancellation becomes LoginCancelEvent, and any other error becomes
			// LoginFailedEvent.
			await TapTapLogin.LoginAsync(async (result) => {
				loginResult = result;
				tapTapProfile = await TapTapLogin.GetProfile();
				TapTapAntiAddiction.StartupWithTapTap(tapTapProfile.unionid);
			},err => {
				UserCancelled cancelError = err.Convert<UserCancelled>();
				if (cancelError != null)
				{
					Event<LoginCancelEvent>.Invoke(new LoginCancelEvent());
					Event<CloseLoginViewEvent>.Invoke();
				}
				else
				{
					Event<LoginFailedEvent>.Invoke(new LoginFailedEvent { error = err});
					Event<CloseLoginViewEvent>.Invoke();
				}
			});
		}

		// 登出
		public void Logout() {
			TapTapLogin.Logout();
            TapTapAntiAddiction.Exit();
		}

		// 自动登录
		public async void AutoLogin() {
			// Follows the same flow as Login but starts from TapLogin.GetAccessToken. Errors are
			// not checked for cancellation and always raise LoginFailedEvent.
			await TapTapLogin.GetAccessToken(async (result) => {
				loginResult = result;
				tapTapProfile = await TapTapLogin.GetProfile();
				TapTapAntiAddiction.StartupWithTapTap(tapTapProfile.unionid);
			},err => {
				Event<LoginFailedEvent>.Invoke(new LoginFailedEvent { error = err });
				Event<CloseLoginViewEvent>.Invoke();
			});
		}

		// 设置自动登录
		public void SetAutoLoginEnabled(bool enabled) {
			Storage.UserPrefs.SetBool(autoLoginKey,enabled);
		}

		// 获取是否是自动登录
		public bool GetAutoLoginEnabled() {
			return Storage.UserPrefs.GetBool(autoLoginKey);
		}
	}
}
