// Shows every .warnCapsLock element while caps lock is on during typing in a password box.
document.addEventListener('keyup', function (e) {
    if (!e.getModifierState || !e.target || e.target.type !== 'password') return;
    var on = e.getModifierState('CapsLock'), w = document.querySelectorAll('.warnCapsLock');
    for (var i = 0; i < w.length; i++) w[i].style.display = on ? '' : 'none';
});
