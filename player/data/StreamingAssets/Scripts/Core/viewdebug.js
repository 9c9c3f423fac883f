// Scripts the viewer runs after the default ones.
