-- Aiming helpers shared by ability scripts.
local aim = {}

-- The free tiles of the map within the ability's range of its caster.
function aim.freeTiles(ability, battle)
  local free = {}
  for _, tile in ipairs(battle:Tiles(ability.Tile, ability.MinRange, ability.MaxRange)) do
    if battle:IsFree(tile) then
      free[#free + 1] = tile
    end
  end
  return free
end

return aim
