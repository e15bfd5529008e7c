/*
 * Data object that holds a single login access level.
 */
using FuelConfigurator.Login;

namespace FuelConfigurator.LocalDB
{
  class LocalLoginManagerDataDto
  {
    public LocalLoginManager.AccessLevel AccessLevel { get; set; }
  }
}
