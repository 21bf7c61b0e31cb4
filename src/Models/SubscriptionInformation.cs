/*
 * Carries the connection and device details that `App` builds and passes to the service's
 * `Initialize`.
 */
using System;

namespace FenriZa.Models
{
	public class SubscriptionInformation
	{
		public string HostName { get; set; }

		public int Port { get; set; }

		public string DeviceType { get; set; } 

		public string DeviceId { get; set; }

		public string LicenseCode { get; set; }

		public string Version { get; set; }
	}
}
