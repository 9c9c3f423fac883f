// Scripts run when the editor or the viewer has started.
