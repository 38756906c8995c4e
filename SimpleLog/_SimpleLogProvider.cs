#region 네임스페이스

using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Provider;
using System.Web.Configuration;

#endregion

#region 프로바이더 로딩 인터페이스

namespace SimpleLog
{
	/// <summary>
	/// SimpleLogProvider 프로바이더 추상 파생 클래스
	/// </summary>
	public abstract class SimpleLogProvider : ProviderBase
	{
		public abstract ICollection GetLogList();
		public abstract void WriteLog(string pageName, string userHostAddress);
	}

	/// <summary>
	/// SimpleLogProvider 프로바이더 인스턴스 생성기
	/// </summary>
	public class SimpleLog
	{
		static private SimpleLogProviderCollection s_Providers = null;
		static private SimpleLogProvider s_Provider = null;
		static private bool s_Initialized = false;
		static private object s_lock = new object();
		static private Exception s_InitializeException = null;

		static public SimpleLogProviderCollection Providers
		{
			get
			{
				Initialize();
				return s_Providers;
			}
		}
		static public string ProviderName
		{
			get
			{
				Initialize();
				return s_Provider.Name;
			}
		}
		static public string ProviderDescription
		{
			get
			{
				Initialize();
				return s_Provider.Description;
			}
		}

		/// <summary>
		/// 프로바이더 인스턴스 초기화.
		/// web.config 에서 프로바이더의 구성이 잘못되었을 경우,
		/// 프로바이더를 초기화하지 못 하기때문에 예외를 던져 알려준다.
		/// </summary>
		static void Initialize()
		{
			// Once initialization has finished, each call rethrows the same stored exception
			// instead of reading the configuration again.
			if (s_Initialized)
			{
				if(s_InitializeException != null)
					throw s_InitializeException;
				else
					return;
			}

			lock(s_lock)
			{
				// A thread that waited here while another one initialized takes that result.
				if(s_Initialized)
				{
					if(s_InitializeException != null)
						throw s_InitializeException;
					return;
				}

				try
				{
					// An exception stored by an earlier attempt that threw is dropped; this attempt
					// decides again.
					s_InitializeException = null;
					// Reads the "system.web/SimpleLog" section. If the section is absent, config
					// is null and the next line throws; the catch below stores that exception and
					// rethrows it on every later call.
					SimpleLogConfigurationHandler config = (SimpleLogConfigurationHandler)System.Configuration.ConfigurationManager.GetSection("system.web/SimpleLog");
					if((config.Providers == null) || (config.Providers.Count < 1))
						throw new ProviderException("SimpleLog 프로바이더의 구성이 올바르지 않습니다.");

					s_Providers = new SimpleLogProviderCollection();

					// 프로바이더의 인스턴스 생성후 인스턴스를 컨테이너에 넣어준다.
					ProvidersHelper.InstantiateProviders(config.Providers, s_Providers, typeof(SimpleLogProvider));
					// After this, the collection's Add throws, so providers are fixed once
					// initialization is done.
					s_Providers.SetReadOnly();		// 더 이상 추가를 하지 못하도록 잠근다.

					if(config.DefaultProvider == null)
						s_InitializeException = new ProviderException("기본프로바이더가 지정되지 않았습니다.");
					else
					{
						try
						{
							// The indexer returns null for an unknown name, so the null check
							// below reports a default name that does not match any configured
							// provider.
							s_Provider = s_Providers[config.DefaultProvider];
						}
						catch
						{}

						// The error carries the config file and line of the defaultProvider
						// attribute, so the message points at the bad setting.
						if(s_Provider == null)
							s_InitializeException = new ConfigurationErrorsException("지정된 기본프로바이더가 존재하지 않습니다",
								config.ElementInformation.Properties["defaultProvider"].Source,
								config.ElementInformation.Properties["defaultProvider"].LineNumber
								);
					}

					// This is skipped when an exception is thrown inside the try; the catch stores
					// that exception for this call, and the next call tries again.
					s_Initialized = true;
				}
				catch(Exception e)
				{
					s_InitializeException = e;
				}

				// Rethrows both stored errors and thrown errors on the first call; a missing
				// default provider does not throw, it only sets the stored exception.
				if(s_InitializeException != null)
					throw s_InitializeException;
			}
		}

		static public ICollection GetLogList()
		{
			Initialize();
			return s_Provider.GetLogList();
		}
		static public void WriteLog(string pageName, string userHostAddress)
		{
			Initialize();
			s_Provider.WriteLog(pageName, userHostAddress);
		}
	}
}

#endregion

#region 프로바이더 설정을 구성하는 인터페이스

namespace SimpleLog
{
	/// <summary>
	/// 프로바이더 설정을 구성하기위하여 사용 되어진다.
	/// defaultProvider 값의 앞뒤 공백은 TypeConverter 로 제거함.
	/// </summary>
	internal class SimpleLogConfigurationHandler : ConfigurationSection
	{
		private static readonly ConfigurationProperty _propDefaultProvider = new ConfigurationProperty("defaultProvider", typeof(string), null, ConfigurationPropertyOptions.None);
		private static readonly ConfigurationProperty _propProviders = new ConfigurationProperty("providers", typeof(ProviderSettingsCollection), null, ConfigurationPropertyOptions.None);

		[ConfigurationProperty("providers")]
		public ProviderSettingsCollection Providers
		{
			get
			{
				return (ProviderSettingsCollection)base[_propProviders];
			}
		}

		/// <summary>
		/// Leading and trailing spaces in defaultProvider are trimmed, so " Sql " matches a
		/// provider named "Sql".
		/// </summary>
		[ConfigurationProperty("defaultProvider", DefaultValue = null)]
		[TypeConverter(typeof(WhiteSpaceTrimStringConverter))]
		public string DefaultProvider
		{
			get
			{
				return (string)base[_propDefaultProvider];
			}
			set
			{
				base[_propDefaultProvider] = value;
			}
		}
	}

	/// <summary>
	/// SimpleLogProvider 프로바이더 컨테이너.
	/// SimpleLogProvider 의 타입이 아닌 프로바이더가 프로바이더 컨테이너에 추가 되는 것을 방지.
	/// </summary>
	public class SimpleLogProviderCollection : ProviderCollection
	{
		new public SimpleLogProvider this[string name]
		{
			get { return (SimpleLogProvider)base[name]; }
		}

		public override void Add(ProviderBase provider)
		{
			if(provider == null)
				throw new ArgumentNullException("provider");

			// Makes the cast in the indexer above always succeed for any provider stored in the
			// collection.
			if(!(provider is SimpleLogProvider))
				throw new ArgumentException("provider 인자는 SimpleLogProvider 형식 이어야 합니다.", "provider");

			base.Add(provider);
		}
	}
}

#endregion
