-- Ether Warp, scripted: the caster fades into the ether while a warp stone falls onto the free
-- tile it aimed at, one step each turn of the channel; when the stone lands the caster steps out
-- onto it, unless the tile was taken meanwhile (the warp fizzles). The stone is secret: only the
-- caster's team sees where it falls.
view = "etherWarp"

local aim = require("lib.aim")
local stone = "objects/warp_stone"

function aimTiles(ability, battle)
  return aim.freeTiles(ability, battle)
end

-- The caster faces the tile it will warp to while it channels.
function channelFacing(ability)
  return ability:FromTarget()
end

function cast(ability, battle, target)
  if not battle:IsFree(target) then
    return false
  end
  ability:Drop(target, stone, ability.ChannelTurns)
  return true
end

function channel(ability, battle, target)
  ability:Fall()
end

function release(ability, battle, target)
  ability:Clear()
  return ability:Warp(target)
end

function fizzle(ability, battle, target)
  ability:Clear()
end
