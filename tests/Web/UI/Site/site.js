// The site's own script, listed in the compound file ~/all.js.
