-- Database schema the client's SQL needs (DataBaseQueryBuilding/ and the settings view models).
-- Load into an empty PostgreSQL database: psql -d <db> -f schema.sql
-- Timestamps are without zone; the DSDB proxy's session runs in Asia/Seoul.

-- Location tree
CREATE TABLE ds_site (
    site_id             serial PRIMARY KEY,
    site_name           text,
    url_path            text,
    file_name           text,
    single_alarm_filter integer NOT NULL DEFAULT 0,
    low_battery_filter  integer NOT NULL DEFAULT 0,
    low_battery_range   integer NOT NULL DEFAULT 0,
    asn_drop_time       integer NOT NULL DEFAULT 0,
    lsn_drop_time       integer NOT NULL DEFAULT 0,
    gw_drop_time        integer NOT NULL DEFAULT 0
);

CREATE TABLE ds_building (
    building_id      serial PRIMARY KEY,
    building_name    text,
    site_id          integer,
    url_path         text,
    file_name        text,
    x_pos            double precision,
    y_pos            double precision,
    tag_strct_layout text,
    tag_bubble_coord text
);

CREATE TABLE ds_floor (
    floor_id         serial PRIMARY KEY,
    floor_no         integer,
    floor_name       text,
    building_id      integer,
    url_path         text,
    file_name        text,
    icon_size        integer NOT NULL DEFAULT 100,
    device_info      integer NOT NULL DEFAULT 0,
    tag_strct_layout text,
    tag_bubble_coord text
);

CREATE TABLE ds_area (
    area_id          serial PRIMARY KEY,
    area_name        text,
    floor_id         integer,
    safe_zone        text,
    tag_strct_layout text,
    tag_bubble_coord text
);

-- Users
CREATE TABLE ds_user (
    user_id          serial PRIMARY KEY,
    login_id         text UNIQUE,
    login_pw         text,
    name             text,
    phone            text,
    company          text,
    user_level       integer,
    sms_yn           boolean,
    account_approval boolean NOT NULL DEFAULT false,
    site_id          integer NOT NULL DEFAULT 0,
    building_id      integer NOT NULL DEFAULT 0,
    current_jwt      text,
    current_jwt_pc   text
);

CREATE TABLE ds_user_log (
    user_id     serial PRIMARY KEY,
    login_id    text,
    insert_date timestamp,
    name        text,
    phone       text,
    user_level  integer,
    site_id     integer,
    building_id integer,
    ipv4        text,
    ipv6        text,
    note        text
);

-- Fire devices
CREATE TABLE ds_sensor (
    mac               bigint PRIMARY KEY,
    name              text,
    type              text,
    ver               text,
    floor_id          integer,
    x_pos             double precision,
    y_pos             double precision,
    create_date       timestamp,
    recv_date         timestamp,
    update_date       timestamp,
    gwmac             bigint,
    code              integer,
    status            integer,
    flame             integer,
    smoke             integer,
    temper            integer,
    bat               integer,
    rssi              integer,
    mode              integer,
    sensor_use        integer,
    flame_thresh      integer,
    flame_keep_thresh integer,
    smoke_thresh      integer,
    temper_thresh     integer,
    difftemper_thresh integer,
    seq_start         bigint,
    seq_current       bigint,
    seq_recv_num      bigint,
    lsnl_model        integer,
    lsnl_24v_status   integer,
    lsnl_24v_value    double precision,
    lsnl_range_over   integer,
    lsnl_sen_adc      integer,
    lsnl_24v_adc      integer,
    lsnl_sen_ran_h    integer,
    lsnl_sen_ran_l    integer,
    lsnl_24v_ran_h    integer,
    lsnl_24v_ran_l    integer,
    control_status    integer NOT NULL DEFAULT 0,
    mapping_cctv      integer,
    drop_time         integer
);

CREATE TABLE ds_gateway (
    mac         bigint PRIMARY KEY,
    name        text,
    type        text,
    floor_id    integer,
    x_pos       double precision,
    y_pos       double precision,
    create_date timestamp,
    recv_date   timestamp,
    update_date timestamp,
    status      integer,
    id          integer,
    ver         integer,
    plug        integer,
    gid         integer,
    ch          integer,
    ip_addr     text,
    drop_time   integer
);

CREATE TABLE ds_asn403 (
    mac               bigint PRIMARY KEY,
    name              text,
    type              text,
    ver               text,
    floor_id          integer,
    x_pos             double precision,
    y_pos             double precision,
    create_date       timestamp,
    recv_date         timestamp,
    update_date       timestamp,
    gwmac             bigint,
    code              integer,
    status            integer,
    bat               integer,
    rssi              integer,
    mode              integer,
    temper_threshold  integer,
    temper_set        integer,
    temper_value      integer,
    tic_alarm         integer,
    tic_heating       integer,
    tic_temper_value  double precision,
    tic_target_temper double precision,
    pm_status         integer,
    pm_value          integer,
    seq_start         bigint,
    seq_current       bigint,
    seq_recv_num      bigint
);

CREATE TABLE ds_camera (
    id          serial PRIMARY KEY,
    name        text,
    account     text,
    password    text,
    ip          text,
    port        integer,
    channel     integer,
    position    integer,
    company     text,
    floor_id    integer,
    x_pos       double precision,
    y_pos       double precision,
    create_date timestamp,
    create_id   text,
    update_date timestamp,
    update_id   text
);

CREATE TABLE ds_memo (
    id          serial PRIMARY KEY,
    floor_id    integer,
    text        text,
    font_size   integer,
    font_weight text,
    font_color  text,
    back_color  text,
    x_pos       double precision NOT NULL DEFAULT 100,
    y_pos       double precision NOT NULL DEFAULT 100,
    create_date timestamp,
    create_id   text,
    update_date timestamp,
    update_id   text
);

-- Alarm schedule filters and their log
CREATE TABLE ds_filter (
    mac                    bigint PRIMARY KEY,
    filter_flame           boolean,
    filter_flame_set_time  integer,
    filter_flame_set_min   integer,
    filter_flame_rel_time  integer,
    filter_flame_rel_min   integer,
    filter_flame_week      integer,
    filter_smoke           boolean,
    filter_smoke_set_time  integer,
    filter_smoke_set_min   integer,
    filter_smoke_rel_time  integer,
    filter_smoke_rel_min   integer,
    filter_smoke_week      integer,
    filter_temper          boolean,
    filter_temper_set_time integer,
    filter_temper_set_min  integer,
    filter_temper_rel_time integer,
    filter_temper_rel_min  integer,
    filter_temper_week     integer
);

CREATE TABLE ds_schedule_log (
    sch_id             serial PRIMARY KEY,
    mac                bigint,
    insert_date        timestamp,
    type               integer,
    flame_time         text,
    flame_day_of_week  integer,
    smoke_time         text,
    smoke_day_of_week  integer,
    temper_time        text,
    temper_day_of_week integer,
    code               integer,
    login_id           text,
    note               text
);

-- Sensor setting requests
CREATE TABLE ds_control (
    log_id               serial PRIMARY KEY,
    mac                  bigint,
    control_status       integer,
    request_date         timestamp,
    response_date        timestamp,
    login_id             text,
    cause                text,
    sensor_use           integer,
    flame_value          integer,
    flame_keep_time      integer,
    smoke_value          integer,
    temper_value         integer,
    diff_temper_value    integer,
    res_sensor_use       integer,
    res_flame_value      integer,
    res_flame_keep_time  integer,
    res_smoke_value      integer,
    res_temper_value     integer,
    res_diff_temper_value integer
);

-- Alarms and device logs (written by the backend)
CREATE TABLE ds_alarm (
    alarm_id     serial PRIMARY KEY,
    mac          bigint,
    code         integer,
    start_date   timestamp,
    confirm_date timestamp,
    user_id      integer,
    confirm_id   integer,
    message      text
);

CREATE TABLE ds_alarm_log (
    log_id      serial PRIMARY KEY,
    alarm_id    integer,
    mac         bigint,
    type        integer,
    insert_date timestamp,
    flame       integer,
    smoke       integer,
    temper      integer,
    bat         integer,
    rssi        integer,
    code        integer
);

CREATE TABLE ds_log_asn (
    log_id            serial PRIMARY KEY,
    mac               bigint,
    gwmac             bigint,
    recv_date         timestamp,
    flame             integer,
    smoke             integer,
    temper            integer,
    bat               integer,
    rssi              integer,
    seq_current       bigint,
    code              integer,
    status            integer,
    sensor_use        integer,
    flame_thresh      integer,
    flame_keep_thresh integer,
    smoke_thresh      integer,
    temper_thresh     integer,
    difftemper_thresh integer
);

CREATE TABLE ds_log_lsn (
    log_id          serial PRIMARY KEY,
    mac             bigint,
    gwmac           bigint,
    recv_date       timestamp,
    flame           integer,
    smoke           integer,
    temper          integer,
    bat             integer,
    rssi            integer,
    seq_current     bigint,
    code            integer,
    status          integer,
    lsnl_model      integer,
    lsnl_24v_status integer,
    lsnl_24v_value  double precision,
    lsnl_range_over integer,
    lsnl_sen_adc    integer,
    lsnl_24v_adc    integer,
    lsnl_sen_ran_h  integer,
    lsnl_sen_ran_l  integer,
    lsnl_24v_ran_h  integer,
    lsnl_24v_ran_l  integer
);

CREATE TABLE ds_log_asn403 (
    log_id            serial PRIMARY KEY,
    mac               bigint,
    gwmac             bigint,
    recv_date         timestamp,
    seq_current       bigint,
    code              integer,
    status            integer,
    bat               integer,
    rssi              integer,
    ver               integer,
    mode              integer,
    temper_threshold  integer,
    temper_set        integer,
    temper_value      integer,
    tic_alarm         integer,
    tic_heating       integer,
    tic_temper_value  double precision,
    tic_target_temper double precision,
    pm_status         integer,
    pm_value          double precision
);

CREATE TABLE ds_log_drop (
    log_id      serial PRIMARY KEY,
    mac         bigint,
    start_date  timestamp,
    finish_date timestamp
);

CREATE TABLE ds_log_maintenance (
    log_id             serial PRIMARY KEY,
    device_mac         bigint,
    device_type        text,
    worker_name        text,
    client_name        text,
    maintenance_date   timestamp,
    maintenance_item   text,
    maintenance_result text,
    maintenance_action text,
    note               text,
    insert_date        timestamp,
    insert_user        text,
    update_date        timestamp,
    update_user        text,
    delete_yn          text NOT NULL DEFAULT 'N'
);

-- Tags (workers and visitors)
CREATE TABLE ds_tag (
    mac              integer PRIMARY KEY,
    name             text,
    type             text,
    floor_id         integer,
    x_pos            double precision,
    y_pos            double precision,
    create_date      timestamp,
    recv_date        timestamp,
    update_date      timestamp,
    status           integer,
    code             integer,
    gwmac            integer,
    lf_id            integer,
    lf_rssi          integer,
    location_mac     integer,
    ch               integer,
    grp              integer,
    rssi             integer,
    tag_type         integer,
    tag_hw_ver       integer,
    tag_fw_major_ver integer,
    tag_fw_minor_ver integer,
    temper           integer,
    bat              integer,
    accel            integer,
    accel_zero_alarm integer,
    msg_id           integer,
    msg_content      text,
    msg_valid_time   integer,
    cmd              integer,
    tag_address      integer,
    user_msg_id      integer,
    user_part        text,
    user_name        text,
    seq_start        bigint,
    seq_current      bigint,
    seq_recv_num     bigint
);

CREATE TABLE ds_tag_gateway (
    mac             integer PRIMARY KEY,
    name            text,
    type            text,
    floor_id        integer,
    mapping_area_id integer,
    x_pos           double precision NOT NULL DEFAULT 100,
    y_pos           double precision NOT NULL DEFAULT 100,
    status          integer NOT NULL DEFAULT 0,
    gate_yn         text,
    create_date     timestamp,
    recv_date       timestamp,
    update_date     timestamp
);

CREATE TABLE ds_tag_alarm (
    alarm_id     serial PRIMARY KEY,
    mac          integer,
    gwmac        integer,
    code         integer,
    start_date   timestamp,
    confirm_date timestamp,
    user_id      integer,
    user_name    text,
    user_type    text,
    contents     text,
    message      text,
    confirm_user text
);

CREATE TABLE ds_log_tag (
    log_id       serial PRIMARY KEY,
    mac          integer,
    gwmac        integer,
    insert_date  timestamp,
    code         integer,
    status       integer,
    lf_id        integer,
    location_mac integer,
    temper       integer,
    seq_current  integer,
    ch           integer,
    grp          integer,
    rssi         integer,
    tag_type     integer,
    bat          integer,
    accel        integer
);

CREATE TABLE ds_log_tag_enter (
    log_id       serial PRIMARY KEY,
    mac          integer,
    gwmac        integer,
    lf_id        integer,
    location_mac integer,
    insert_date  timestamp
);

CREATE TABLE ds_log_tag_message (
    log_id      serial PRIMARY KEY,
    mac         integer,
    gwmac       integer,
    msg_id      integer,
    message     text,
    time        integer,
    insert_date timestamp
);

CREATE TABLE ds_employee (
    id          serial PRIMARY KEY,
    name        text,
    birth       text,
    phone       text,
    section     text,
    department  text,
    mapping_yn  text,
    mapping_tag integer,
    create_date timestamp,
    update_date timestamp,
    update_user text
);

CREATE TABLE ds_visitor (
    id               serial PRIMARY KEY,
    name             text,
    birth            text,
    phone            text,
    section          text,
    company_name     text,
    visit_dept       text,
    visit_gate       text,
    visit_purpose    text,
    a_visitor        text,
    guard            text,
    vehicle_kind     text,
    vehicle_number   text,
    zone_level_id    integer,
    individual_check text,
    visit_ppe_pay    text,
    visit_ppe_rtr    text,
    phone_sticker    text,
    mapping_yn       text,
    mapping_tag      integer,
    create_date      timestamp,
    create_user      text,
    update_date      timestamp,
    update_user      text
);

CREATE TABLE ds_log_tag_visitor (
    id             serial PRIMARY KEY,
    visitor_id     integer,
    name           text,
    birth          text,
    phone          text,
    section        text,
    company_name   text,
    visit_dept     text,
    visit_gate     text,
    visit_purpose  text,
    a_visitor      text,
    guard          text,
    vehicle_kind   text,
    vehicle_number text,
    zone_level_id  integer,
    mapping_tag    integer,
    phone_sticker  text,
    visit_ppe_pay  text,
    visit_ppe_rtr  text,
    in_time        timestamp,
    out_time       timestamp,
    create_date    timestamp,
    create_user    text
);

CREATE TABLE ds_company (
    id              serial PRIMARY KEY,
    company_name    text,
    ceo_name        text,
    business_number text,
    phone           text,
    bigo            text,
    create_date     timestamp,
    create_user     text,
    update_date     timestamp,
    update_user     text
);

CREATE TABLE ds_zone_level (
    id              serial PRIMARY KEY,
    zone_level_name text UNIQUE,
    create_date     timestamp,
    create_user     text,
    update_date     timestamp,
    update_user     text
);

CREATE TABLE ds_zone_level_info (
    id          integer,
    site_id     integer,
    building_id integer,
    floor_id    integer,
    area_id     integer
);

-- Emergency training
CREATE TABLE ds_log_emer_training (
    log_id          serial PRIMARY KEY,
    training_name   text,
    start_time      timestamp,
    end_time        timestamp,
    end_yn          text,
    safety_cnt      integer,
    not_safety_cnt  integer,
    safety_percent  integer,
    note            text,
    insert_date     timestamp,
    insert_user     text
);

CREATE TABLE ds_log_emer_training_unit (
    training_id    integer,
    tag_mac        integer,
    worker_name    text,
    worker_phone   text,
    worker_type    text,
    accel          integer,
    inout          text,
    site_id        integer,
    site_name      text,
    building_id    integer,
    building_name  text,
    floor_id       integer,
    floor_name     text,
    area_id        integer,
    area_name      text,
    area_safe_zone text
);

-- Views
-- Every placed device (fire sensors, gateways, addition devices, tag gateways, cameras) with its floor, building and site.
CREATE VIEW ds_view_floor AS
SELECT d.mac, d.name, d.type, f.floor_id, f.floor_no, f.floor_name, f.url_path, f.file_name,
       b.building_id, b.building_name, s.site_id, s.site_name, s.low_battery_filter, s.low_battery_range
FROM (
    SELECT mac, name, type, floor_id FROM ds_sensor
    UNION ALL SELECT mac, name, type, floor_id FROM ds_gateway
    UNION ALL SELECT mac, name, type, floor_id FROM ds_asn403
    UNION ALL SELECT mac, name, type, floor_id FROM ds_tag_gateway
    UNION ALL SELECT id, name, 'CCTV', floor_id FROM ds_camera
) d
JOIN ds_floor f ON d.floor_id = f.floor_id
JOIN ds_building b ON f.building_id = b.building_id
JOIN ds_site s ON b.site_id = s.site_id;

-- Employees and visitors that can carry a tag.
CREATE VIEW ds_view_workers AS
SELECT mapping_tag, name, phone, section AS worker_type, mapping_yn, department FROM ds_employee
UNION ALL
SELECT mapping_tag, name, phone, section AS worker_type, mapping_yn, visit_dept AS department FROM ds_visitor;

-- Each tag with the area, floor, building and site of the tag gateway it was last located by.
CREATE VIEW vw_tag_location AS
SELECT t.mac AS tag_id, t.name AS tag_name, g.mac AS ap_id, g.gate_yn, t.lf_id,
       a.area_id, a.area_name, a.safe_zone AS area_safe_zone,
       f.floor_id, f.floor_name, f.url_path AS floor_url_path, f.file_name AS floor_file_name,
       b.building_id, b.building_name, s.site_id, s.site_name, s.low_battery_filter, s.low_battery_range
FROM ds_tag t
JOIN ds_tag_gateway g ON t.location_mac = g.mac
JOIN ds_area a ON g.mapping_area_id = a.area_id
JOIN ds_floor f ON a.floor_id = f.floor_id
JOIN ds_building b ON f.building_id = b.building_id
JOIN ds_site s ON b.site_id = s.site_id;
