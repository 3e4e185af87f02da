-- Alarm log rows the backend writes for sensor 1234500001 (QueryTests.AlarmLog_SearchByMac_PagesNewestFirst).
DELETE FROM ds_alarm_log WHERE mac = 1234500001;
INSERT INTO ds_alarm_log (alarm_id, mac, type, insert_date, flame, smoke, temper, bat, rssi, code) VALUES
    (1, 1234500001, 1, NOW() - INTERVAL '3 minutes', 1, 0, 25, 90, 60, 1),
    (1, 1234500001, 1, NOW() - INTERVAL '2 minutes', 1, 1, 31, 90, 60, 3),
    (1, 1234500001, 1, NOW() - INTERVAL '1 minutes', 0, 0, 24, 90, 60, 0);
