using Autofac;
using Autofac.Builder;

namespace Torleren.Vellelia.General.Server.DependencyInjection
{
	/// <summary>
	/// A module's registrations of its services with the server's container.
	/// </summary>
	public abstract class ServicesModule : Module
	{
	}

	/// <summary>
	/// The registration call of the container version the modules were written for.
	/// </summary>
	public static class RegistrationExtensions
	{
		/// <summary>
		/// One instance for all requests.
		/// </summary>
		public static IRegistrationBuilder<TLimit, TActivatorData, TRegistrationStyle> SingletonScoped<TLimit, TActivatorData, TRegistrationStyle>(
			this IRegistrationBuilder<TLimit, TActivatorData, TRegistrationStyle> registration)
		{
			return registration.SingleInstance();
		}
	}
}
