/*
 * A plain list of configuration items with no behaviour of its own.
 */
using System.Collections.Generic;

namespace MPlayer.Common
{
	public class Config : List<ConfigItem>
	{
	}
}
