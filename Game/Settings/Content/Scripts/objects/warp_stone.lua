-- The warp stone of the scripted Ether Warp: it falls as a meteor, and only its owner's team
-- sees it.
view = "meteor"
secret = true
particle = "Prefab/Particles/Meteor"
