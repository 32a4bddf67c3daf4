/*
 * Holds process-wide state behind static accessors: a lazily created Device, the logger, the
 * dispense mode and per-piece delay that Device reads on every dispense, the token, the API
 * address and a currency table read from currencies.json beside the executable. Setters only store
 * values and check none of them.
 */
using VALVAVO.Solvano;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace VALVAVO.Solvano
{
	static class Globals
	{
		private static Device? device;
		private static Logger? logger;
		private static bool random_result;
		private static int Port;

		/// <summary>
		/// ALL by default. Device stops early on PARTIAL, and on NONE it dispenses nothing and adds
		/// the rest to Not_dispensed.
		/// </summary>
		private static DispenseOutput dispense_output = DispenseOutput.ALL;

		private static int transactionID = 0;
		private static string token = "";
		private static int token_expiration = 15;
		private static int dispense_delay = 1000;

		// HTTPS
		public static bool UseHttps = true;    // Enable HTTPS
		private static string absoluteUrl;
		private static string _selectedCurrency = "EUR";

		private static List<CurrencyConfig>? _currencies;

		public static string SelectedCurrency
		{
			get { return _selectedCurrency; }
			set { _selectedCurrency = value; }
		}

		public static void LoadCurrencies()
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "currencies.json");
			if (File.Exists(path))
				_currencies = JsonConvert.DeserializeObject<List<CurrencyConfig>>(File.ReadAllText(path));
		}

		public static List<CurrencyConfig> GetCurrencies()
		{
			// A missing file leaves the list null, so each later call tries the load again and
			// GetCurrencyConfig returns null.
			if (_currencies == null) LoadCurrencies();
			return _currencies!;
		}

		public static CurrencyConfig? GetCurrencyConfig(string code)
		{
			return GetCurrencies()?.Find(c => c.Code == code);
		}

		public static Device GetDevice()
		{
			// Created on first use, so every caller after that gets the same instance.
			if (device == null)
			{
				return device = new Device();
			}
			else
				return device;
		}
		public static Logger? GetLogger()
		{
			return logger;
		}
		public static int GetTokenExpiration()
		{
			return token_expiration;
		}
		public static void SetTokenExpiration(int minutes)
		{
			token_expiration = minutes;
		}

		public static string GetToken()
		{
			return token;
		}
		public static void SetToken(string t)
		{
			token = t;
		}
		public static string GetAPIUrl()
		{
			return absoluteUrl;
		}
		public static void SetAPIUrl(string url)
		{
			absoluteUrl = url;
		}
		public static void SetPort(int port)
		{
			Port = port;
			// The scheme is fixed when the port is set, so changing UseHttps later does not
			// rebuild the address. For example, port 8443 with UseHttps true gives the HTTPS form
			// ending in :8443/api.
			absoluteUrl = (UseHttps ? "https://127.0.0.1:" : "http://127.0.0.1:") + port.ToString() + "/api";
		}
		public static int GetPort()
		{
			return Port;
		}

		public static void SetLogger(Logger log)
		{
			logger = log;
		}
		public static bool RandomResult()
		{
			// Returns whatever SetOperationResult last stored; nothing here picks a random value.
			return random_result;
		}
		public static void SetOperationResult(bool result)
		{
			random_result = result;
		}

		public static DispenseOutput GetDispenseOutput()
		{
			return dispense_output;
		}
		public static void  SetDispenseOutput(DispenseOutput d)
		{
			dispense_output = d;
		}
		public static int GetDispenseDelay()
		{
			return dispense_delay;
		}
		public static void SetDispenseDelay(int delay_ms)
		{
			dispense_delay = delay_ms;
		}

		public static int GetTransactionID()
		{ return transactionID; }
		public static void SetTransactionID(int val) { transactionID = val; }

		// Helpers
		public static string GetLocalIPAddress()
		{
			var host = Dns.GetHostEntry(Dns.GetHostName());
			// The first IPv4 entry in the host's address list is returned, and a host with only
			// IPv6 addresses reaches the throw.
			foreach (var ip in host.AddressList)
			{
				if (ip.AddressFamily == AddressFamily.InterNetwork)
				{
					return ip.ToString();
				}
			}
			throw new Exception("No network adapters with an IPv4 address in the system!");
		}

		public static string FormatCurrency(int value, string currencyCode)
		{
			var cfg = GetCurrencyConfig(currencyCode);
			// Values are in hundredths, so 1250 becomes 12.50, written with the current culture's
			// decimal separator. Without a config entry no symbol is added.
			string formatted = ((decimal)value / 100).ToString("0.00");
			if (cfg != null)
				return cfg.SymbolBefore ? cfg.Symbol + formatted : formatted + " " + cfg.Symbol;
			return formatted;
		}
	}
}
