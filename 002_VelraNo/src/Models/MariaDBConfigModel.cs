/*
 * An empty observable model that declares no properties and only inherits change notification from
 * ObservableObject.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models;

public class MariaDBConfigModel : ObservableObject
{

}
